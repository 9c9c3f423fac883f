/*
 * Command that calls a JavaScript function in the hosting web page through
 * Application.ExternalCall, using interfaceName as the function name. Execute chooses the first
 * argument from fromBuffer: a value read by path from ObjectManager, a list of objects from an
 * ObjectGroup, or nothing when no key is set. A plain value is passed as it is, except that
 * vectors become strings. An object list is serialised into one JSON array string that describes
 * each object's ids, transform, bounds, properties and placement data. The entries of exArguments
 * follow in order, with objects and arrays sent as JSON text and scalars sent as strings.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 触发插件给HTML定义好的接口
    /// </summary>
	public class CmdExecuteHtmlInterface : ObjectCommand
    {
        /// <summary>
        /// 接口名
        /// </summary>
        protected string interfaceName = string.Empty;

        /// <summary>
        /// HTML给插件定义的接口可以有多个，插件仅支持单个参数。
        /// 如果该接口需要多个参数，把参数写到exArguments上，会按照顺序放到参数列表的后面。
        /// </summary>
        protected JsonData exArguments;

		public CmdExecuteHtmlInterface()
        {

        }

        public override void Execute()
        {
            // baseObjects decides the branch below: null means simple arguments, and non-null
            // means the object list is serialised.
            List<BaseObject> baseObjects = null;
            object parameters = null;
            if (!string.IsNullOrEmpty(fromBuffer.Key))
            {
                // 前缀为“ObjectManager”表示变量为ObjectManager.Instance对象下的变量。
                if (fromBuffer.Key == "ObjectManager")
                {
                    Debug.Log(fromBuffer.Value);
                    parameters = Util.GetPropertyByPath(ObjectManager.Instance, fromBuffer.Value);
                    // GetType is called on the value read from the path, so that value must not be
                    // null.
                    Type type = parameters.GetType();
                    // 如果是字符串，则为变量名
                    if (type == Util.GetTypeBuffer("string"))
                    {
                        baseObjects = null;
                    }else if (type== Util.GetTypeBuffer("List<BaseObject>"))
                    {
                        baseObjects=(List<BaseObject>)parameters;
                    }
                }
                // 前缀为“ObjectGroup”表示变量名为组名。这个变量会传递给调用目标组内所有的物体。
                else if (fromBuffer.Key == "ObjectGroup")
                {
                    string objectGroupName = fromBuffer.Value;
                    // A non-null group takes the object branch even when it is empty, and then
                    // sends "[]" as the first argument.
                    baseObjects = ObjectManager.Instance.FindGroup(objectGroupName);
                }
                else
                {
                    throw new Exception("Command " + GetType().Name + " parse \"fromBuffer\", but cann't find " + fromBuffer.Key);
                }
            }

            // The count is one for the buffered value plus one for each exArguments entry, e.g. a
            // Vector3 value and two extras give three arguments.
            int argCount = 0;
            // 如果物体组为null，说明只传递简单的参数，没有调用到物体。
            if (baseObjects == null)
            {
                if (parameters != null)
                {
                    argCount = 1;
                }
                if (exArguments != null)
                {
                    argCount += exArguments.Count;
                }

                // With no buffered value and no extras, the call is made with an empty argument
                // array.
                object[] args = new object[argCount];

                if (parameters != null)
                {
                    Type type = parameters.GetType();
                    // Vectors are converted to strings through StringConverter before they are
                    // sent to the page; other values are passed unchanged.
                    if (type == Util.GetTypeBuffer("Vector2"))
                    {
                        args[0] = StringConverter.ToString((Vector2)parameters);
                    }
                    else if (type == Util.GetTypeBuffer("Vector3"))
                    {
                        args[0] = StringConverter.ToString((Vector3)parameters);
                    }
                    else
                    {
                        args[0] = parameters;
                    }
                }

                if (exArguments != null)
                {
                    // The extras shift by one when the buffered value occupies slot 0.
                    int offset = parameters != null ? 1 : 0;
                    for (int i = 0; i < exArguments.Count; i++)
                    {
                        // Objects and arrays are sent as JSON text so the page can parse them;
                        // scalars use ToString.
                        if (exArguments[i].IsObject)
                        {
                            args[i + offset] = exArguments[i].ToJson();
                        }
                        else if(exArguments[i].IsArray)
                        {
                            args[i + offset] = exArguments[i].ToJson();
                        }
                        else
                        {
                            args[i + offset] = exArguments[i].ToString();
                        }
                    }
                }
                Application.ExternalCall(interfaceName, args);
            }
            //传递物体组
            else
            {
                // The serialised list always occupies slot 0, so at least one argument is sent.
                argCount = 1;
                JsonData outputJsonData = new JsonData();
                outputJsonData.SetJsonType(JsonType.Array);

                for (int i = 0; i < baseObjects.Count; i++)
                {
                    BaseObject baseObject = baseObjects[i];

                    JsonData baseObjectJson = new JsonData();
                    // Each object becomes a JSON object keyed by these field names, which the page
                    // uses to read it.
                    baseObjectJson["ID"] = baseObject.ID;
                    baseObjectJson["Name"] = baseObject.name;
                    baseObjectJson["UserID"] = baseObject.UserID;
                    // ParentObject is dereferenced directly, so every object in the list needs a
                    // parent.
                    baseObjectJson["ParentObjectUserID"] = baseObject.ParentObject.UserID;
                    baseObjectJson["ParentObjectID"] = baseObject.ParentObject.ID;

                    baseObjectJson["Position"] = StringConverter.ToString(baseObject.transform.position);
                    baseObjectJson["LocalPosition"] = StringConverter.ToString(baseObject.transform.localPosition);
                    baseObjectJson["Scale"] = StringConverter.ToString(baseObject.transform.localScale);
                    baseObjectJson["Rotation"] = StringConverter.ToString(baseObject.transform.rotation);

                    // Bounds are computed from the object's colliders and written as strings for
                    // the max and min corners.
                    var bounds = ObjectUtil.CalculateColliderBounds(baseObject.transform);
                    baseObjectJson["BoundBoxMax"] = StringConverter.ToString(bounds.max);
                    baseObjectJson["BoundBoxMin"] = StringConverter.ToString(bounds.min);
                    // PropertyDict is only emitted when it is non-empty, so the page has to treat
                    // the field as optional.
                    if (baseObject.PropertyDict.Count>0)
                    {
                        baseObjectJson["PropertyDict"] = new JsonData();
                        foreach (KeyValuePair<string,string> item in baseObject.PropertyDict)
                        {
                            baseObjectJson["PropertyDict"][item.Key] = item.Value;
                        }
                    }

                    // Bundle fields are added for placements; the VideoProbe fields are checked
                    // only inside this placement branch.
                    if (baseObject is Placement)
                    {
                        Placement placement = (Placement)baseObjects[i];
                        baseObjectJson["BundleId"] = placement.BundleId;
                        baseObjectJson["BundleSize"] = StringConverter.ToString(placement.BundleObj.size);
                        baseObjectJson["BundleVersion"] = placement.BundleObj.version;
                        baseObjectJson["BundleTitle"] = placement.BundleObj.title;

                        if (placement.MonitorDatas.RealTimeData.Count>0)
                        {
                            // The key contains a literal slash; it is one flat field name, not a
                            // nested path.
                            baseObjectJson["MonitorDatas/RealTimeData"] = new JsonData();
                            foreach (KeyValuePair<string,string> item in placement.MonitorDatas.RealTimeData)
                            {
                                baseObjectJson["MonitorDatas/RealTimeData"][item.Key]=item.Value;
                            }
                        }
                        // The class id, not a type test, selects the VideoProbe cast.
                        if (baseObject.ClsID==ClassIDType.VideoProbe)
                        {
                            VideoProbe videoProbe = (VideoProbe)baseObjects[i];
                            baseObjectJson["URL"] = videoProbe.URL;
                            baseObjectJson["Pitch"] = videoProbe.Pitch;
                            baseObjectJson["FieldOfView"] = videoProbe.fieldOfView;
                            baseObjectJson["ViewLength"] = videoProbe.viewLength;
                            baseObjectJson["Aspect"] = videoProbe.aspect;
                        }
                    }

                    outputJsonData.Add(baseObjectJson);
                }

                if (exArguments != null)
                {
                    // The extras come after the list, e.g. two extras give three arguments.
                    argCount = exArguments.Count+1;
                }

                object[] args = new object[argCount];
                args[0] = outputJsonData.ToJson();

                if (exArguments != null)
                {
                    for (int i = 0; i < exArguments.Count; i++)
                    {
                        // This is the same conversion as in the simple branch, shifted by one
                        // because the list occupies slot 0.
                        if (exArguments[i].IsObject || exArguments[i].IsArray)
                        {
                            args[i + 1] = exArguments[i].ToJson();
                        }
                        else
                        {
                            args[i + 1] = exArguments[i].ToString();
                        }
                    }
                }
                Application.ExternalCall(interfaceName, args);
            }

        }

        public override void UnExecute()
        {

        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // interfaceName stays empty when the field is absent, and it is used as the name of
            // the page function.
            if (jsonData.ContainsKey("interfaceName"))
            {
                interfaceName = jsonData["interfaceName"].ToString();
            }
            if (jsonData.ContainsKey("exArguments"))
            {
                exArguments = jsonData["exArguments"];
            }
        }

    }
}
