/*
 * Destroys one wall corner by ID, along with its walls through the corner destroy command, and
 * then regenerates the rooms under the corner's parent, keeping both child commands so that undo
 * runs them in reverse.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
	public class CmdDestoryWallCornerAndReBuildRooms:BaseCommand
	{
		List<BaseCommand> cmds = new List<BaseCommand>();
		string cornerId;
		public CmdDestoryWallCornerAndReBuildRooms(string id)
		{
			cornerId = id;
		}

		public override void Execute()
		{
			cmds.Clear();
			// The corner is fetched before it is destroyed so that its ParentObject is still
			// available for room generation.
			WallCorner corner = ObjectManager.Instance.FindObject<WallCorner>(cornerId);
			CmdDestroyWallCorner cmdDestroyWallCorner = new CmdDestroyWallCorner(cornerId);
			cmdDestroyWallCorner.Execute();
			cmds.Add(cmdDestroyWallCorner);

			CmdGenerateAllRooms cmdGenerateAllRooms = new CmdGenerateAllRooms(corner.ParentObject);
			cmdGenerateAllRooms.Execute();
			cmds.Add(cmdGenerateAllRooms);
		}

		public override void UnExecute()
		{
			for(int i = cmds.Count - 1; i > -1; i--)
			{
				cmds[i].UnExecute();
			}
		}
	}
}
