namespace Talmevik.EFExtension
{
	/// <summary>
	/// The validation interface that any entity object using self-validation must support.
	/// </summary>
	public interface ISelfValidator
	{
		/// <summary>
		/// Returns the broken rules; an empty collection means the entity passed.
		/// </summary>
		BrokenRuleCollection Validate();
	}
}
