/*
 * Names the recommendation value key that ToRecombeeItem copies into the marked property.
 */
using System;

namespace Sydenor.Backend.Recombee.Models
{
	public class RecombeeNameAttribute : Attribute
	{
		public string Name { get; }

		public RecombeeNameAttribute(string name)
		{
			Name = name;
		}
	}
}
