/*
 * A bindable list that can persist or discard pending edits and report them.
 */
using System.Collections;
using System.ComponentModel;

namespace Talmevik.EFExtension
{
    public interface ISupportDataEdit : IBindingList, IList, ICollection, IEnumerable
    {
        void SaveChanges();

        void RejectAllChanges();

        bool HasChanges { get; }
    }
}
