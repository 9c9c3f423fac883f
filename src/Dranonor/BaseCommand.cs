/*
 * Abstract base for undoable commands: subclasses implement Execute and UnExecute, may override
 * the JSON methods and Update, and set the protected oneShot and dirtyScene flags, which are
 * exposed read-only.
 */
using UnityEngine;
using LitJson;

namespace Dranonor
{
	public abstract class BaseCommand
	{
		protected bool oneShot = true;
		protected bool dirtyScene = true;

		protected BaseCommand ()
		{
		}

		public virtual void FromJson(JsonData jsonData)
		{

		}

		public virtual string ToJson()
		{
			return null;
		}
		
		public bool OneShot
		{
			get{ return oneShot; }
		}
		
		public bool DirtyScene
		{
			get{ return dirtyScene; }
		}
		
		
		public virtual bool Update ()
		{
			return true;
		}
		
		
		public abstract void Execute();
		
		public abstract void UnExecute();
	}
}
