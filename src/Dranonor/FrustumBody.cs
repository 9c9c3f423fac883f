/*
 * Builds and drives a frustum display: a child GameObject with a mesh and a Vectrosity border
 * line, styled from VideoProbe's tag, materials and texture. CreateBody must run before the other
 * methods, since they all dereference body and border. Hide turns both parts off, while Show
 * brings back only those that the showBody and showBorder flags allow. ShowBody and ShowBorder
 * change those flags and the visibility together. The base UpdateBody only advances the scan
 * position, and ClearBody destroys both objects.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace Dranonor
{
    class FrustumBody
    {
        /// <summary>
        /// Null until CreateBody runs; ClearBody destroys it.
        /// </summary>
        protected GameObject body;
        protected VectorLine border;
        /// <summary>
        /// Hide leaves these flags untouched, so a later Show restores only the parts still enabled
        /// here.
        /// </summary>
        protected bool showBody = true;
        protected bool showBorder = true;

        /// <summary>
        /// 睃过速度  1/second
        /// </summary>
        public float scanSpeed = 0.4f;
        /// <summary>
        /// 当前睃过位置(1-0)
        /// </summary>
        public float curScan = 1;

        public FrustumBody()
        {

        }

        public virtual void CreateBody(Transform parent)
        {
            body = new GameObject("body");
            body.tag = VideoProbe.FrustumTag;
            body.transform.parent = parent;
            body.transform.localPosition = Vector3.zero;
            body.transform.localRotation = Quaternion.identity;
            MeshFilter mf = body.AddComponent<MeshFilter>();
            MeshRenderer mr =  body.AddComponent<MeshRenderer>();
            mr.material = VideoProbe.bodyMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            List<Vector3> points = new List<Vector3>();
            // Eight zero points are placeholders that a subclass overwrites in pairs, one pair per
            // edge.
            points.AddRange(new Vector3[8]);
            border = new VectorLine("border", points, VideoProbe.borderTex, 5);
            // The border's points are therefore read in the body's local space.
            border.drawTransform = body.transform;
            border.material = VideoProbe.borderMat;
            curScan = 1;
        }

        public virtual void UpdateBody(Vector3[] keyPoints, bool canUpdate)
        {
            // With scanSpeed 0.4, a sweep from 1 down to 0 takes 1 / 0.4 = 2.5 seconds before it
            // wraps back to 1.
            curScan -= Time.deltaTime * scanSpeed;
            if (curScan <= 0)
            {
                curScan = 1;
            }
        }

        public virtual void ClearBody()
        {
            VectorLine.Destroy(ref border);
            Object.Destroy(body);
        }

        public virtual void Hide()
        {
            body.SetActive(false);
            border.active = false;
        }

        public virtual void Show()
        {
            if(showBody)
                body.SetActive(true);
            if(showBorder)
                border.active = true;
        }
        
        public virtual void SetBodyColor(Color clr)
        {
            MeshRenderer mr = body.GetComponent<MeshRenderer>();
            if (mr != null)
            {
                // The material keeps its own RGB and takes only the alpha, while emission gets the
                // full colour.
                Color mclr = mr.material.color;
                mclr.a = clr.a;
                mr.material.color = mclr;
                mr.material.SetColor("_EmissionColor", clr );
            }
        }

        public virtual void SetBorderColor(Color clr)
        {
            border.SetColor(clr);
        }

        public virtual void ShowBody(bool show)
        {
            // Returning early on an unchanged value skips redundant SetActive calls.
            if (showBody == show) return;
            showBody = show;
            body.SetActive(show);
        }

        public virtual void ShowBorder(bool show)
        {
            if (showBorder == show) return;
            showBorder = show;
            border.active = show;
        }

        public virtual void SetBoderWidth(float width)
        {
            border.SetWidth(width);
        }

    }
}
