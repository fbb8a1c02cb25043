/*
 * Extension methods that read the conceptual (CSpace) model of an ObjectContext and return entity
 * type names as string lists.
 */
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Metadata.Edm;

namespace Talmevik.EFExtension
{
	public static class Metadata
	{
		public static List<string> GetEntityTypes(this ObjectContext context)
		{
			return context.MetadataWorkspace.GetItems(DataSpace.CSpace)
				.Where(meta => (meta.BuiltInTypeKind == BuiltInTypeKind.EntityType))
				.Select(meta => (meta as EntityType).Name).ToList();
		}

		/// <summary>
		/// Keeps only entity types with a base type, so root and standalone types are left out.
		/// </summary>
		public static List<string> GetInheritTypes(this ObjectContext context)
		{
			return context.MetadataWorkspace.GetItems(DataSpace.CSpace)
				.Where(m => m.BuiltInTypeKind == BuiltInTypeKind.EntityType)
				.Select(meta => meta as EntityType)
				.Where(e => (e.BaseType != null))
				.Select(e => e.Name)
				.ToList();
		}
	}
}
