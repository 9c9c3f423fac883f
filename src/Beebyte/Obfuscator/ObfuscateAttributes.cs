using System;

namespace Beebyte.Obfuscator
{

	/**
	 * Add to a class, struct or a method to skip obfuscation
	 */
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter)]
	public class SkipAttribute : Attribute
	{
		public SkipAttribute()
		{
		}
	}

	/**
	 * Skip renaming a member, still obfuscate any literals.
	 * It is more fine-grained alternative to the Skip attribute
	 */
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter)]
	public class SkipRenameAttribute : Attribute
	{
		public SkipRenameAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface)]
	public class RenameAttribute : Attribute
	{
		private readonly string target;
		/// <summary>
		/// Because this constructor is private, RenameAttribute can only be applied with a target
		/// argument.
		/// </summary>
		private RenameAttribute()
		{
		}

		public RenameAttribute(string target)
		{
			this.target = target;
		}

		public string GetTarget()
		{
			return target;
		}
	}


	[AttributeUsage(AttributeTargets.Method)]
	public class ObfuscateLiteralsAttribute : Attribute
	{
		public ObfuscateLiteralsAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface)]
	public class ReplaceLiteralsWithNameAttribute : Attribute
	{
		public ReplaceLiteralsWithNameAttribute()
		{
		}
	}
}
