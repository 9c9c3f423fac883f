/*
 * A uGUI Image that shows a 0–100 value as its fill amount, scaled by an open angle for a full
 * radial fill.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    public class WidgetProgress : Image
    {
        string des = string.Empty;
        public string ExternalDes
        {
            get { return des; }
            set { des = value; }
        }

        public Color ExternalColor
        {
            get { return color; }
            set { color = value; }
        }

        int percent = 0;
        public int ExternalValue
        {
            get
            {
                return percent;
            }
            set
            {
                SetValue(value);
            }
        }

        int openAngle = 360;
        public int ExternalOpenAngle
        {
            get
            {
                return openAngle;
            }
            set
            {
                // Takes effect at the next SetValue.
                openAngle = value;
            }
        }

        public void SetColor(Color c)
        {
            color = c;
        }

        public void SetValue(int v)
        {
            percent = v;
            // Horizontal and vertical fills use v/100, so 40 gives 0.4. Radial360 also scales by
            // the open angle: 50 with an angle of 270 gives 135/360 = 0.375. Other fill methods
            // only store the value.
            if (Image.FillMethod.Horizontal == fillMethod || Image.FillMethod.Vertical == fillMethod)
            {
                fillAmount = v * 0.01f;
            }
            if (Image.FillMethod.Radial360 == fillMethod)
            {
                float gRatio = openAngle * (v * 0.01f);
                fillAmount = gRatio / 360.0f;
            }
        }
    }
}
