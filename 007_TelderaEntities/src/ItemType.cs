/*
 * Lists three item kinds whose values run 0, 1, 2 in declaration order, so reordering them changes
 * any stored numbers.
 */
using System;

namespace Teldera.Entities
{
	[Serializable]
	public enum ItemType
	{
		File,
		Mail,
		Contact
	}
}
