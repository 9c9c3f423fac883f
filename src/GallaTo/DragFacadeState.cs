/*
 * Overrides DragPlacementState's final step to create a facade on the current building instead of
 * a placement. The facade is created and selected in one command group and stored as
 * resultPlacement. In deploy mode it also gets a cloned UserID and fires the deploy and create
 * events.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo
{
	public class DragFacadeState : DragPlacementState {
		
		protected override void CreateFinalObject()
		{
			if ( !picked || puttingObject == null ) return;

            CommandManager.Instance.Begin("CreateFacade");
            // The selection is snapshotted before CmdChangeSelection replaces it.
            Selector.Instance.Snapshot();
            Vector3 objPos = puttingObject.transform.position - World.current.transform.position;
            // The position is stored relative to the current building when there is one, and
            // relative to the world otherwise.
            if (Building.current) {
                objPos = puttingObject.transform.position - Building.current.transform.position;
            }

            CmdCreateFacade cmdCreateFacade = new CmdCreateFacade(bundleObj.id, objPos, puttingObject.transform.rotation, Vector3.one, Building.current);

            CommandManager.Instance.Execute(cmdCreateFacade);
            var facade = cmdCreateFacade.GetResult();

            CommandManager.Instance.Execute(new CmdChangeSelection(Selector.Instance.SelectedList, facade));

			resultPlacement = facade;

			// The UserID and the deploy and create events apply only while the DeployManager
			// exists and is deploying. They run before Commit, inside the same command group.
			if( DeployManager.Instance && DeployManager.Instance.IsDeploying)
			{
				facade.UserID = facade.CloneUserID(facade.BundleObj.title);
			
				System.Collections.Generic.List<BaseObject> c = new System.Collections.Generic.List<BaseObject>();
				c.Add(facade);
				EventManager.Instance.FireEvent(null,Dranonor.EventType.DeployObjects,new EventParamsDeployObjects(c));
				FireCreateEvent(facade);
			}
            CommandManager.Instance.Commit();
		}
	}
}
