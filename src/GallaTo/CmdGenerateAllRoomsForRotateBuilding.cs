using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
	/// <summary>
	/// Generates the rooms of one floor plan again after its building's rotation was applied to
	/// its contents (which removes the old rooms): one room per outline found from the walls, with
	/// default tiles. Undo removes the rooms it made.
	/// </summary>
	public class CmdGenerateAllRoomsForRotateBuilding : BaseCommand
	{
		public static string CmdName = "GenerateAllRoomsForRotateBuilding";

		private List<CmdCreateRoom> mCmds = new List<CmdCreateRoom>();

		public CmdGenerateAllRoomsForRotateBuilding()
		{
		}

		public CmdGenerateAllRoomsForRotateBuilding(Dranonor.FloorPlan plan)
		{
			List<RoomAlgoritmData> roomDatas;
			RoomAlgorithm.AutoDetectRoomCorners(plan.wallList, plan.cornerList, out roomDatas);
			for (int i = 0; i < roomDatas.Count; i++)
			{
				mCmds.Add(new CmdCreateRoom("Room", roomDatas[i], Ceiling.DefaultBlockSize.x, Ceiling.DefaultBlockSize.y, null, plan));
			}
		}

		public override void Execute()
		{
			for (int i = 0; i < mCmds.Count; i++)
			{
				mCmds[i].Execute();
			}
		}

		public override void UnExecute()
		{
			for (int i = mCmds.Count - 1; i >= 0; i--)
			{
				mCmds[i].UnExecute();
			}
		}
	}
}
