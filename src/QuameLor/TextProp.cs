/*
 * Exposes a 3D text object's content, font size, height above floor, angle and horizontal or
 * vertical layout to the property editor, writing straight to the Text3D.
 */
using UnityEngine;
using QuameLor;
using Dranonor;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public class TextProp : ObjectProp
    {
        public string Title = "文属性设置";
        Text3D target;

        public TextProp(Text3D text)
        {
            SetTarget(text);
        }

        public void SetTarget(Text3D text)
        {
            // Stores any value including null, and no Reset override clears it.
            target = text;
        }

        [Prop("内容")]
        public string Content
        {
            get
            {
                return target.Text;
            }
            set
            {
                target.Text = value;
            }
        }

        [Prop("大小 ")]
        public int FontSize
        {
            get
            {
                return target.GetFontSize();
            }
            set
            {
                target.SetFontSize(value);
            }
        }

        [Prop("悬空")]
        public float AboveHeight
        {
            get
            {
                return target.Suspend;

            }
            set
            {
                target.Suspend = value;
            }
        }


        [Prop("角度")]
        public float Angle
        {
            get
            {
                return target.RotateY;
            }
            set
            {
                // Util.FloatEqual gates the change, so an equal angle skips the Build.
                if(Util.FloatEqual(target.RotateY, value) == false)
                {
                    target.RotateY = value;
                    target.Build();
                }
            }
        }

        [Prop("水平或垂直")]
        public bool HV
        {
            get
            {
                return target.IsVertical;
            }
            set
            {
                // Only a real change of orientation sets IsVertical and rebuilds.
                if(target.IsVertical != value)
                {
                    target.IsVertical = value;
                    target.Build();
                }
            }
        }
        }
}
