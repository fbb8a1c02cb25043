/*
 * Contract for entities exposing a nullable deletion timestamp and GUID.
 */
using System;

namespace Talmevik.EFExtension
{
	public interface IArchiveObject
	{
		DateTime? DeletedDate { get; set; }
		Guid? DeletedGUID { get; set; }
	}
}
