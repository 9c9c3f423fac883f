/*
 * Keeps the scene's placemarks, both keyed by id and in a list, loads named JSON templates from
 * Resources at start, caches textures by key, and works out each frame which placemark is under
 * the mouse. Update raycasts the UI at the mouse position and sorts PlacemarkList by GetSort,
 * highest first. It takes the first placemark whose isPointOver reports a hit, fires enter and
 * leave events through EventManager when the picked id changes, and pushes a description into
 * TooltipPanel. Picking walks only PlacemarkList while DestroyPlacemark looks up PlacemarkDict, so
 * a placemark must be in both to be picked and later destroyed by key.
 */
using UnityEngine;

using LitJson;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

namespace Dranonor
{
    public class PlacemarkManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; if several instances wake, the last one to run Awake is kept.
        /// </summary>
        public static PlacemarkManager Instance { get; private set; }

        /// <summary>
        /// Template JSON keyed by template name, filled once in Start.
        /// </summary>
        public Dictionary<String, JsonData> PlacemarkTemplate = new Dictionary<string, JsonData>();
        /// <summary>
        /// PlacemarkDict and PlacemarkList hold the same placemarks; Update re-sorts the list every
        /// frame, so an index into it does not stay valid between frames.
        /// </summary>
        public Dictionary<String, Placemark> PlacemarkDict = new Dictionary<string, Placemark>();
        public Dictionary<String, LayerPanel> LayerPanelDict = new Dictionary<string, LayerPanel>();
        public List<Placemark> PlacemarkList = new List<Placemark>();

        

        private GameObject Billboards;

        /// <summary>
        /// Textures cached by key. SetBufferTexture keeps the first texture stored for a key and
        /// ignores later ones, and RemoveBufferTexture only drops the entry without destroying the
        /// texture.
        /// </summary>
        private Dictionary<string, Texture2D> TextureBuffer = new Dictionary<string, Texture2D>();
        public bool TextureBufferEnable = true;
        private void Awake()
        {
            Instance = this;
        }

        // Use this for initialization
        void Start()
        {
            //点模版
            PlacemarkTemplate.Add("默认模版", JsonMapper.ToObject(Resources.Load<TextAsset>("uGUI/Placemark/默认模版").text));
            PlacemarkTemplate.Add("默认模版2", JsonMapper.ToObject(Resources.Load<TextAsset>("uGUI/Placemark/默认模版2").text));
            PlacemarkTemplate.Add("默认模版3", JsonMapper.ToObject(Resources.Load<TextAsset>("uGUI/Placemark/默认模版3").text));
            PlacemarkTemplate.Add("默认模版4", JsonMapper.ToObject(Resources.Load<TextAsset>("uGUI/Placemark/默认模版4").text));
            PlacemarkTemplate.Add("默认模版5", JsonMapper.ToObject(Resources.Load<TextAsset>("uGUI/Placemark/默认模版5").text));
            PlacemarkTemplate.Add("默认模版_menu1", JsonMapper.ToObject(Resources.Load<TextAsset>("uGUI/Placemark/默认模版_menu1").text));
            PlacemarkTemplate.Add("template_icon", JsonMapper.ToObject(Resources.Load<TextAsset>("uGUI/Placemark/template_icon").text));
            PlacemarkTemplate.Add("template_text", JsonMapper.ToObject(Resources.Load<TextAsset>("uGUI/Placemark/template_text").text));
            PlacemarkTemplate.Add("template_subtitle", JsonMapper.ToObject(Resources.Load<TextAsset>("uGUI/Placemark/template_subtitle").text));
            PlacemarkTemplate.Add("_布告板_1", JsonMapper.ToObject(Resources.Load<TextAsset>("Billboards/_布告板_1").text));
            PlacemarkTemplate.Add("_布告板_2", JsonMapper.ToObject(Resources.Load<TextAsset>("Billboards/_布告板_2").text));
            PlacemarkTemplate.Add("_布告板_3", JsonMapper.ToObject(Resources.Load<TextAsset>("Billboards/_布告板_3").text));
            PlacemarkTemplate.Add("_布告板_4", JsonMapper.ToObject(Resources.Load<TextAsset>("Billboards/_布告板_4").text));
            PlacemarkTemplate.Add("_布告板_5", JsonMapper.ToObject(Resources.Load<TextAsset>("Billboards/_布告板_5").text));
            PlacemarkTemplate.Add("_布告板_6", JsonMapper.ToObject(Resources.Load<TextAsset>("Billboards/_布告板_6").text));
            PlacemarkTemplate.Add("_布告板_7", JsonMapper.ToObject(Resources.Load<TextAsset>("Billboards/_布告板_7").text));
            Billboards = GUIManager.Instance.BillboardRoot;
        }

        /// <summary>
        /// Returns null when the key is absent, so callers can treat null as a cache miss.
        /// </summary>
        public Texture2D GetBufferTexture(string key)
        {
            if (TextureBuffer.ContainsKey(key))
            {
                return TextureBuffer[key];
            }
            return null;
        }

        public void SetBufferTexture(string key,Texture2D tex)
        {
            if (!TextureBuffer.ContainsKey(key))
            {
                TextureBuffer.Add(key, tex);
            }
        }
        public void RemoveBufferTexture(string key)
        {
            if (TextureBuffer.ContainsKey(key))
            {
                TextureBuffer.Remove(key);
            }
        }

        /// <summary>
        /// Copies the keys first because DestroyPlacemark removes entries from PlacemarkDict, and
        /// removing while enumerating the live key collection would throw.
        /// </summary>
        public void ClearAll()
        {
            List<string> all = new List<string>(PlacemarkDict.Keys);
            for(int i=0;i< all.Count;i++)
                DestroyPlacemark(all[i]);
        }
        /// <summary>
        /// Destroys both the mark's GameObject from GetMarkObject and the Placemark component
        /// itself, then drops it from both collections; an unknown key is only logged.
        /// </summary>
        public void DestroyPlacemark(string key)
        {
            if (PlacemarkDict.ContainsKey(key))
            {
                Placemark remove = PlacemarkDict[key];
                PlacemarkList.Remove(remove);
                Destroy(PlacemarkDict[key].GetMarkObject());
                Destroy(PlacemarkDict[key]);
                PlacemarkDict.Remove(key);
            }
            else
            {
                Debug.Log("DestroyPlacemark [" + key + "] Not found");
            }
        }

        /// <summary>
        /// Scans in the current PlacemarkList order, which is the GetSort order left by the last
        /// Update, and returns the first placemark whose isPointOver accepts go, or null.
        /// </summary>
        public Placemark QueryPickPlacemark(GameObject go)
        {
            Placemark pickPlacemark = null;
            for (int i = 0; i < PlacemarkList.Count; i++)
            {
                Placemark plamark = PlacemarkList[i] as Placemark;
                bool ret = plamark.isPointOver(go);
                if (ret)
                {
                    pickPlacemark = plamark;
                    break;
                }
            }
            return pickPlacemark;
        }
        /// <summary>
        /// Reused raycast buffer, cleared at the start of each Update so hits never carry over from
        /// the previous frame.
        /// </summary>
        List<RaycastResult> results = new List<RaycastResult>();
        /// <summary>
        /// Id of the placemark the mouse last entered and has not yet left; an empty string means
        /// none, and Update uses it to decide when to fire enter and leave events.
        /// </summary>
        private string lastPickPlacemarkName = string.Empty;
        private string PickPlacemarkName = string.Empty;

        /// <summary>
        /// Walks obj along a slash-separated path, with backslashes turned into slashes first,
        /// creating an empty JsonData for each missing intermediate key and assigning input at the
        /// last segment. For example "style/color" on an empty object first adds style as a new
        /// JsonData, then sets style.color to input.
        /// </summary>
        public void setPropertyByPath(JsonData obj, string path, JsonData input)
        {
            path = path.Replace("\\", "/");
            string[] propPath = path.Split('/');
            object tmp = obj;
            for (int i = 0; i < propPath.Length; i++)
            {
                if (tmp.GetType() == typeof(JsonData))
                {
                    JsonData js = (JsonData)tmp;
                    if (js.ContainsKey(propPath[i]))
                    {
                        if (i == propPath.Length - 1)
                        {
                            js[propPath[i]] = input;
                        }
                        else
                        {
                            tmp = js[propPath[i]];
                        }
                    }
                    else
                    {
                        //Assert NOT found
                        if (i == propPath.Length - 1)
                        {
                            js[propPath[i]] = input;
                        }
                        else
                        {
                            js[propPath[i]] = new JsonData();
                            tmp = js[propPath[i]];
                        }
                    }
                }
            }
        }
        // Update is called once per frame
        void Update()
        {
            // Builds a pointer event at the current mouse position and collects every UI raycast
            // hit there into results.
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;
            results.Clear();
            EventSystem.current.RaycastAll(pointerData, results);

            // Sorts by GetSort descending, so the placemark with the higher sort value comes first
            // and wins the pick when several overlap. List.Sort is not stable, so equal values may
            // swap order between frames.
            PlacemarkList.Sort(delegate (Placemark left, Placemark right)
            {
                if (left.GetSort() < right.GetSort())
                {
                    return 1;
                }
                else if (left.GetSort() == right.GetSort())
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            });
            // Returns before the loop when there are no placemarks, so the leave-event and tooltip
            // handling below is skipped on an empty list.
            if (PlacemarkList.Count <= 0) return;
            for (int i = 0; i < PlacemarkList.Count; i++)
            {
                Placemark plamark = PlacemarkList[i] as Placemark;
                // The first hit ends the loop with break, so placemarks after it in sorted order
                // are not visited that frame and get neither leave events nor tooltip clearing.
                bool ret = plamark.isPointOver(results);
                if (ret)
                {



                    // The enter event fires only for placemarks with a host, and only when the
                    // picked id differs from the last one, so hovering the same placemark over
                    // many frames fires it once.
                    Placement d = plamark.GetHost();
                    if (d != null)
                    {
                        PickPlacemarkName = plamark.PlacemarkId;
                        if (lastPickPlacemarkName != PickPlacemarkName)
                        {
                            lastPickPlacemarkName = PickPlacemarkName;
                            EventManager.Instance.FireEvent(plamark, EventType.OnMouseEnterPlacemark, new EventPlacemarkOnMouseEnter(plamark));
                        }
                    }


                    // A non-empty ExternalDes takes priority over the description of the widget
                    // under the pointer; when both are empty the tooltip text is left unchanged.
                    if (plamark.ExternalDes != string.Empty)
                    {
                        TooltipPanel.Instance.PlacemarkDescription = plamark.ExternalDes;
                    }
                    else
                    {
                        string des = plamark.getWidgetDes(results);
                        if (des != string.Empty)
                        {
                            TooltipPanel.Instance.PlacemarkDescription = des;
                        }
                    }
                    break;
                }
                else
                {
                    // Runs for every placemark checked before the first hit, or for all of them
                    // when nothing is hit. Example: with the list [A, B] and the mouse over B, A
                    // misses and clears the tooltip, then B hits and sets it again in the same
                    // frame.
                    if (lastPickPlacemarkName != string.Empty && lastPickPlacemarkName == plamark.PlacemarkId)
                    {
                        lastPickPlacemarkName = string.Empty;
                        EventManager.Instance.FireEvent(plamark, EventType.OnMouseLeavePlacemark, new EventPlacemarkOnMouseLeave(plamark));
                    }
                    if (TooltipPanel.Instance.PlacemarkDescription != string.Empty)
                    {
                        TooltipPanel.Instance.PlacemarkDescription = string.Empty;
                    }
                }
            }
        }
    }
}
