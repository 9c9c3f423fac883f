using LitJson;
using System;

namespace QuameLor
{
    public class CmdShowPanel : ObjectCommand
    {
        private bool showPanel = false;
        private string panelName = string.Empty;

        public CmdShowPanel()
        {
        }

        public override void Execute()
        {
            switch (panelName)
            {
                case "uiviewpointico":
                    Dranonor.ViewPointUI.Instance.ShowViewPointPreviewPanel(showPanel);
                    break;
                case "viewpointpanel":
                    if (PlanPanel.Instance)
                        PlanPanel.Instance.ShowHideTools[0] = showPanel;
                    if (Dranonor.ViewPointUI.Instance != null)
                        Dranonor.ViewPointUI.Instance.ShowVeiwPointUI(showPanel);
                    break;
                case "viewpointico":
                    if (PlanPanel.Instance)
                        PlanPanel.Instance.ShowHideTools[1] = showPanel;
                    break;
                case "searchpanel":
                    if (Dranonor.SearchPanel.Instance != null)
                        Dranonor.SearchPanel.Instance.Open();
                    break;
                case "switch3dpanel":
                    if (Dranonor.Switch3DPanel.Instance)
                        Dranonor.Switch3DPanel.Instance.enabled = showPanel;
                    break;
                case "effectpanel":
                    break;
                case "screenshotpanel":
                    if (PlanPanel.Instance)
                        PlanPanel.Instance.ShowHideTools[2] = showPanel;
                    if (Dranonor.PrintScreenPanel.Instance)
                        Dranonor.PrintScreenPanel.Instance.state = showPanel;
                    break;
                case "levelpanel":
                    if (LevelPanel.Instance)
                        LevelPanel.Instance.enabled = showPanel;
                    break;
                case "toolpanel":
                    break;
                case "alignpanel":
                    if (Dranonor.AlignPanel.Instance)
                        if (showPanel)
                            Dranonor.AlignPanel.Instance.Show();
                        else
                            Dranonor.AlignPanel.Instance.Hide();
                    break;
                case "colorpanel":
                    break;
                case "viewpointanimplaymenu":
                    if (Dranonor.ViewPointAnimPlayMenu.Instance)
                        Dranonor.ViewPointAnimPlayMenu.Instance.CanShow = showPanel;
                    break;
                case "searchpage":
                    if (Dranonor.SearchPage.Instance)
                        Dranonor.SearchPage.Instance.Show(showPanel);
                    break;
            }
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            showPanel = false;
            if (jsonData.ContainsKey("shown"))
                showPanel = bool.Parse(jsonData["shown"].ToString());
            if (jsonData.ContainsKey("enable"))
                showPanel = bool.Parse(jsonData["enable"].ToString());
            panelName = string.Empty;
            if (jsonData.ContainsKey("panel"))
            {
                panelName = jsonData["panel"].ToString();
                panelName = panelName.Trim().ToLower();
            }
        }
    }

    public class CmdShowPanelICO : Dranonor.BaseCommand
    {
        bool showIcon = false;
        string iconName = string.Empty;

        public CmdShowPanelICO()
        {

        }

        public override void Execute()
        {
            switch (iconName)
            {
                case "uiviewpointico":
                    Dranonor.ViewPointUI.Instance.ShowViewPointPreviewPanel(showIcon);
                    break;
                case "viewpointpanelico":
                    if (PlanPanel.Instance)
                        PlanPanel.Instance.ShowHideTools[0] = showIcon;
                    break;
                case "viewpointico":
                    if (PlanPanel.Instance)
                        PlanPanel.Instance.ShowHideTools[1] = showIcon;
                    break;
                case "screenshotico":
                    if (PlanPanel.Instance)
                        PlanPanel.Instance.ShowHideTools[2] = showIcon;
                    break;
                case "fpsputico":
                    if (Dranonor.Switch3DPanel.Instance)
                        Dranonor.Switch3DPanel.Instance.ShowHideIcon[0] = showIcon;
                    break;
            }
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            showIcon = false;
            if (jsonData.ContainsKey("shown"))
                showIcon = bool.Parse(jsonData["shown"].ToString());
            if (jsonData.ContainsKey("enable"))
                showIcon = bool.Parse(jsonData["enable"].ToString());
            iconName = string.Empty;
            if (jsonData.ContainsKey("name"))
                iconName = jsonData["name"].ToString().Trim().ToLower();
        }
    }

    public class CmdIsMobileClient : ObjectCommand
    {
        public CmdIsMobileClient()
        { }

        public override void Execute()
        {
            bool isMobile = false;
            #if UNITY_EDITOR
            #elif UNITY_IPHONE
            isMobile = true;
            #elif UNITY_ANDROID
            isMobile = true;
            #endif

            SaveToBuffer(toBuffer, isMobile);
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
    }

    public class CmdSaveViewPoint : ObjectCommand
    {
        public CmdSaveViewPoint()
        { }

        public override void Execute()
        {
            JsonData viewJson = Dranonor.SnapshotManager.Instance.Snapshot();
            UnityEngine.Debug.Log("viewJson: " + viewJson.ToJson());
        }

        public override void FromJson(JsonData jsonData)
        {
        }
    }

    public class CmdRecoverViewPoint : ObjectCommand
    {
        private JsonData jsonCmd;
        public CmdRecoverViewPoint()
        { }

        public override void Execute()
        {
            JsonData currentCmd = null;
            if (jsonCmd.IsArray)
            {
                currentCmd = jsonCmd;
            }
            else if (jsonCmd.IsString)
            {
                currentCmd = JsonMapper.ToObject(jsonCmd.ToString());
            }
            if (currentCmd != null)
            {
                Dranonor.SnapshotManager.Instance.Recover(currentCmd);
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            if (jsonData.ContainsKey("content"))
            {
                jsonCmd = jsonData["content"];
            }
        }
    }
}
