/*
 * Creates one placement from a bundle inside a floor plan, as an undoable command. It is built
 * either in code with a pose and a plan, or from JSON. JSON may also give a user id, a parent by
 * id or by user id, a position read from the command buffer, and a reference object that the pose
 * is made relative to. Execute resolves the plan, bundle, buffered position and reference in that
 * order, creates a VideoProbe or a plain Placement, and fires PLACEMENT_CREATED; UnExecute
 * destroys the object by its id.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;


namespace Dranonor
{
    public class CmdCreatePlacement : ObjectCommand
    {
        protected string planId;
        protected string planUserId;
        protected string bundleId;
        protected Vector3 pos = Vector3.zero;
        /// <summary>
        /// Euler angles from JSON; when they are nonzero they replace quat in Execute.
        /// </summary>
        protected Vector3 rot = Vector3.zero;
        protected Quaternion quat = Quaternion.identity;
        protected Vector3 scl = Vector3.one;

        protected Placement result;

        /// <summary>
        /// Copied to the placement's ReceiveDataEnabled; FromJson also counts each true value with
        /// the license manager.
        /// </summary>
        protected bool receiveData;

		/// <summary>
		/// Buffer key and value for the position; an empty key means no buffered position is used.
		/// </summary>
		protected KeyValuePair<string, string> posFromBuffer = new KeyValuePair<string, string>(string.Empty,string.Empty);

		protected string referParam = string.Empty;
		protected int referMode;// 0=pos,param没用;1=ID,param是ID;2=UID,param是UID;3=引用缓冲区,param是{idx:XXXX}
		protected KeyValuePair<string, string> referFromBuffer = new KeyValuePair<string, string>(string.Empty,string.Empty);

        public CmdCreatePlacement()
        {

        }

        public CmdCreatePlacement(string bdId, Vector3 p, Quaternion r, Vector3 s, FloorPlan plan)
        {
            if(DeployManager.Instance && DeployManager.Instance.IsDeploying)
            {
                ObjectManager.Instance.GenIdFunc = 1;
            }
            // The id is fixed here, so UnExecute and a repeated Execute refer to the same object.
            this.id = ObjectManager.Instance.GenObjectID();
            this.bundleId = bdId;
            this.pos = p;
            this.quat = r;
            this.scl = s;
            this.planId = plan.ID;
        }
		public CmdCreatePlacement(string pmID, string bdId, Vector3 p, Quaternion r, Vector3 s, FloorPlan plan)
		{
			if(DeployManager.Instance && DeployManager.Instance.IsDeploying)
			{
				ObjectManager.Instance.GenIdFunc = 1;
			}
			// Takes a caller-supplied id instead of generating one.
			this.id = pmID;
			this.bundleId = bdId;
			this.pos = p;
			this.quat = r;
			this.scl = s;
			this.planId = plan.ID;
		}

        public static string CmdName = "CreatePlacement";
        public virtual Placement GetResult()
        {
            return this.result;
        }

        public override void Execute()
        {
            // 检查是否已经被创建过了
            if(!string.IsNullOrEmpty(userId))
            {
                // A live object with the same user id stops the create, so running the command
                // twice makes only one object.
                BaseObject obj = UserObjectManager.Instance.FindObject(userId);
                if(obj != null)
                {
                    UnityEngine.Debug.Log("UserID 已存在，不可创建物体");
                    return;
                }
            }

            //拿到父物体
            FloorPlan plan = null;
            // A plan found by user id wins; the plain id is only the fallback.
            if(!string.IsNullOrEmpty(planUserId)) {
                plan = UserObjectManager.Instance.FindObject(planUserId) as FloorPlan;
            }
            if(plan == null && !string.IsNullOrEmpty(planId)) {
			    plan = ObjectManager.Instance.FindObject<FloorPlan>(planId);
            }            
			
            //创建物体
            Placement pm = null;
			
            //拿到bundle
            BundleObj bundle = BundleLibrary.Instance.FindBundleObj(this.bundleId);
			
            if(bundle == null)
            {
                UnityEngine.Debug.Log("bundle not found! " + this.bundleId);
                return;
            }

			// The buffer holds a world position, which is turned into the plan's local space, so a
			// plan must have been found by this point.
			if(!string.IsNullOrEmpty(posFromBuffer.Key)) {
				this.pos = (Vector3)GetFromBuffer(this.posFromBuffer);
				this.pos = plan.transform.InverseTransformPoint(this.pos);
			}

            // Nonzero Euler angles override quat; for example rot (0,90,0) gives a 90 degree turn
            // about Y, whatever quat held.
            if(this.rot != Vector3.zero){
                this.quat = Quaternion.Euler(this.rot);
            }


			BaseObject refer = null;
			if(referMode == 1 && referParam != string.Empty)
			{
				refer = ObjectManager.Instance.FindObject<BaseObject>(referParam);
			}
			else if(referMode == 2 && referParam != string.Empty)
			{
				refer = UserObjectManager.Instance.FindObject(referParam);
			}
			else if(referMode == 3 && !string.IsNullOrEmpty(referFromBuffer.Key))
			{
				refer = GetFromBuffer(referFromBuffer) as BaseObject;
			}


			if(refer != null)
			{
				// The reference's world position minus the plan's is added to pos: a reference at
				// (5,0,0), a plan at (1,0,0) and pos (0,0,2) give (4,0,2). The reference rotation
				// is applied before the command's own rotation.
				this.pos += refer.transform.position - plan.transform.position;
				this.quat = refer.transform.rotation * this.quat;
			}

            // Video probe bundles get a VideoProbe with a localized name; every other bundle type
            // gets a Placement with the default name.
            if(bundle.type == BundleType.VideoProbe) {
                pm = ObjectManager.Instance.CreateObject<VideoProbe>(this.id, plan);
                pm.BuildParam(Language.get("监控摄像头"), this.bundleId, this.pos, this.quat, this.scl);
            }
            else {
                pm = ObjectManager.Instance.CreateObject<Placement>(this.id, plan);
                if(pm)
                {
                    pm.BuildParam(Placement.DefaultName, this.bundleId, this.pos, this.quat, this.scl);
                }
            }
            // A failed create ends the command before the user id, the event or the result is set.
            if(pm == null)
            {
                return;
            }
            if(!string.IsNullOrEmpty(userId))
            {
                pm.UserID = this.userId;
            }

            // Outside editing mode the new object is made pickable in the display settings.
            if(!BaseApp.Instance.IsEditing) {
                SceneLoader.Instance.GetDisplaySetting().SetPickable(pm.ID, true);
            }
            pm.ReceiveDataEnabled = this.receiveData;

            this.result = pm;
            // Fired last, once the user id, pickability and data flag are in place.
            CommandEventManager.Instance.FireEvent(CommandEventType.PLACEMENT_CREATED, pm);
        }

        public override void UnExecute()
        {
            ObjectManager.Instance.DestroyObject(this.id);
        }

        /// <summary>
        /// Writes the cmd name, the bundle and any pose value that differs from its default; ids,
        /// plan and buffer settings are not written.
        /// </summary>
        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();

            writer.WriteObjectStart();

            writer.WritePropertyName("cmd");
            writer.Write(CmdName);

            writer.WritePropertyName("bundleID");
            writer.Write(bundleId);

            if(pos != Vector3.zero)
            {
                writer.WritePropertyName("pos");
                writer.Write(StringConverter.ToString(pos));
            }

            if(quat != Quaternion.identity)
            {
                writer.WritePropertyName("quat");
                writer.Write(StringConverter.ToString(quat));
            }

            if(scl != Vector3.one)
            {
                writer.WritePropertyName("scl");
                writer.Write(StringConverter.ToString(scl));
            }

            writer.WriteObjectEnd();

            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // An id from the base parse is kept; otherwise a fresh one is generated and fixed for
            // later undo.
            if(string.IsNullOrEmpty(id)) {
                id = ObjectManager.Instance.GenObjectID();
            }
            if(jsonData.ContainsKey("parentId")) {
                this.planId = jsonData["parentId"].ToString();
            }
            else {
                // With no parentId the current floor plan becomes the parent.
                this.planId = FloorPlan.current.ID;
            }
            if(jsonData.ContainsKey("parentUid")) {
                this.planUserId = jsonData["parentUid"].ToString();
            }
            // bundleId is read without a presence check, so every record must have it.
            this.bundleId = jsonData["bundleId"].ToString();
            this.pos = Vector3.zero;
            if(jsonData.ContainsKey("pos")) {
                this.pos = JsonConverter.ParseVector3(jsonData["pos"]);
            }
            this.quat = Quaternion.identity;
            if(jsonData.ContainsKey("quat")) {
                this.quat = JsonConverter.ParseQuaternion(jsonData["quat"]);
            }
            this.rot = Vector3.zero;
            if(jsonData.ContainsKey("rot"))
            {
                this.rot = JsonConverter.ParseVector3(jsonData["rot"]);
            }
            this.scl = Vector3.one;
            if(jsonData.ContainsKey("scl")) {
                this.scl = JsonConverter.ParseVector3(jsonData["scl"]);
            }
            if(jsonData.ContainsKey("receiveData")) {
                bool.TryParse(jsonData["receiveData"].ToString(), out receiveData);
                // The license count rises on each parse with receiveData true, before Execute has
                // run.
                if(receiveData && LicenseManager.Instance) {
                    LicenseManager.Instance.ReceiveDataCount++;
                }
            }

			if(jsonData.ContainsKey("posFromBuffer"))
			{
				string k = string.Empty, v = string.Empty;
				// Only the last key and value of the object are kept; for example {idx: 3} gives
				// the key "idx" and the value "3".
				foreach(KeyValuePair<string, JsonData> pair in jsonData["posFromBuffer"].Inst_Object)
				{
					k = pair.Key.ToString();
					v = pair.Value.ToString();
				}
				this.posFromBuffer = new KeyValuePair<string, string>(k, v);
			}

			// Proxy keys are checked in the order id, user id, buffer, and the first one present
			// sets the mode. With none of them, referMode stays 0 and no reference is used.
			referMode = 0;
			if(jsonData.ContainsKey("transformProxyId"))
			{
				referParam = jsonData["transformProxyId"].ToString();
				referMode = 1;
			}
			else if(jsonData.ContainsKey("transformProxyUid"))
			{
				referParam = jsonData["transformProxyUid"].ToString();
				referMode = 2;
			}
			else if(jsonData.ContainsKey("transformProxyFromBuffer"))
			{
				string k = string.Empty, v = string.Empty;
				foreach(KeyValuePair<string, JsonData> pair in jsonData["transformProxyFromBuffer"].Inst_Object)
				{
					k = pair.Key.ToString();
					v = pair.Value.ToString();
				}
				referFromBuffer = new KeyValuePair<string, string>(k, v);
				referMode = 3;
			}
        }
    }
}
