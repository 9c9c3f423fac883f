/*
 * Destroys one wall by ID and regenerates the rooms under its parent, recording both child
 * commands so that undo reverses them newest first.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
	public class CmdDestoryWallAndReBuildRooms:BaseCommand
	{
		List<BaseCommand> cmds = new List<BaseCommand>();
		string wallId;
		public CmdDestoryWallAndReBuildRooms(string id)
		{
			wallId = id;
		}

		public override void Execute()
		{
			// Clearing first stops a repeated Execute from piling up old child commands.
			cmds.Clear();
			// The wall is looked up before it is destroyed because its ParentObject is still
			// needed afterwards.
			Wall wall = ObjectManager.Instance.FindObject<Wall>(wallId);
			CmdDestroyWall cmdDestroyWall = new CmdDestroyWall(wallId);
			cmdDestroyWall.Execute();
			cmds.Add(cmdDestroyWall);

			CmdGenerateAllRooms cmdGenerateAllRooms = new CmdGenerateAllRooms(wall.ParentObject);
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
