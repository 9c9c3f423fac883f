/*
 * Builds an arrow polyline from saved JSON point data and keeps its point handles and red
 * connecting segments matched to the vertex list. Build turns each pending JSON entry into a point
 * whose position becomes a vertex, then calls the base build. InitEdit grows or shrinks the points
 * and segments to fit the vertices, then places them relative to the line's transform and shows
 * them according to the editing state.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
namespace QuameLor
{
    public class ArrowDataLine : Dranonor.ArrowDataLine
    {
        public ArrowDataLine()
            : base()
        {

        }

        public override void Build()
        {
            // Pending JSON data becomes points only while not yet loaded, and clearing it
            // afterwards stops a repeated Build from adding the same points again.
            if (!mIsLoaded)
            {
                if (loadPointsDataList.Count > 0)
                {
                    for (int i = 0; i < loadPointsDataList.Count; i++)
                    {
                        LitJson.JsonData pointData = loadPointsDataList[i];
                        ArrowDataLinePoint point = Dranonor.ObjectManager.Instance.CreateObject<ArrowDataLinePoint>(pointData["id"].ToString(), this);
                        point.LoadJson(pointData);
                        this.pointsList.Add(point);
                        point.Build();
                        // Each loaded point's position becomes a vertex, so vertex order follows
                        // the JSON list order.
                        verticesList.Add(point.GetPosition());
                    }
                }
                this.loadPointsDataList.Clear();
            }

            base.Build();
        }
        protected override void InitEdit()
        {
            int pointsCount = pointsList.Count;
            int verticesCount = verticesList.Count;
            // Point user IDs are based on the line's UserID when it is set, and on ID otherwise.
            string strID = "";
            if (string.IsNullOrEmpty(UserID))
            {
                strID = ID;
            }
            else
            {
                strID = UserID;
            }
            if (pointsCount < verticesCount)
            {
                int addCount = verticesCount - pointsCount;
                for (int i = 0; i < addCount; i++)
                {
                    ArrowDataLinePoint point = Dranonor.ObjectManager.Instance.CreateObject<ArrowDataLinePoint>(Dranonor.ObjectManager.Instance.GenObjectID(), this);
                    this.pointsList.Add(point);
                    point.Build();
                    maxPointIndex++;
                    // Example: with strID "L1" and maxPointIndex 3, the new point gets "L1_4"; the
                    // counter only increases, so numbers are not reused after removals.
                    point.UserID = strID + "_" + maxPointIndex;
                }
            }
            else if (pointsCount > verticesCount)
            {
                int removeCount = pointsCount - verticesCount;
                for (int i = 0; i < removeCount; i++)
                {
                    // Surplus points are taken from the front of the list, so the last points
                    // remain.
                    CurveLinePoint point = pointsList[0];
                    point.Clear();
                    pointsList.Remove(point);
                }
            }

            int connectCount = connectLinesList.Count;
            // A polyline of n vertices needs n-1 segments, so 4 vertices give 3; the max keeps
            // zero vertices at zero segments.
            int needCount = Mathf.Max(verticesCount - 1, 0);
            if (connectCount < needCount)
            {
                int addCount = needCount - connectCount;
                for (int i = 0; i < addCount; i++)
                {
                    Line line = Dranonor.ObjectManager.Instance.CreateObject<Line>(ObjectManager.Instance.GenObjectID(), this);
                    line.transform.parent = this.transform;
                    connectLinesList.Add(line);
                    line.transform.position = this.transform.position;
                }
            }
            else if (connectCount > needCount)
            {
                int removeCount = connectCount - needCount;
                for (int i = 0; i < removeCount; i++)
                {
                    Line line = connectLinesList[0];
                    connectLinesList.Remove(line);
                    Dranonor.ObjectManager.Instance.DestroyObject(line);
                }
            }

            for (int i = 0; i < verticesCount; i++)
            {
                // Vertices are stored as offsets from this transform, so the transform position is
                // added to get world positions.
                pointsList[i].SetPosition(verticesList[i] + this.transform.position);
                //点编辑状态
                pointsList[i].Show(this.IsEditing);
                if (i != verticesCount - 1)
                {
                    // Segment i joins vertex i to vertex i+1, raised 0.1 on y; the last vertex
                    // starts no segment.
                    connectLinesList[i].Path = new Vector3[] { verticesList[i] + new Vector3(0, 0.1f, 0) + this.transform.position, verticesList[i + 1] + new Vector3(0, 0.1f, 0) + this.transform.position };
                    connectLinesList[i].SetColor(Color.red);
                    connectLinesList[i].Build();
                    connectLinesList[i].gameObject.SetActive(isEditing);
                }
            }
        
        }
    }
}
