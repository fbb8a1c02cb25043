using Talmevik.Security;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;

namespace Talmevik.EFExtension
{
    /// <summary>
    /// This binding list automatcally archive deleting entity instead of deleting.
    /// </summary>
    public class ArchivableEntityBindingList<T> : AuthenticateBindingList<T> where T : EntityObject, IArchiveObject
    {
        public ArchivableEntityBindingList(ObjectContext context, Func<T, bool> viewFilter = null, IEnumerable<T> list = null)
            : base(context, viewFilter, list)
        { }

        /// <summary>
        /// Archives instead of deleting, and the stamp reaches the database only on SaveChanges. A
        /// row added and not saved yet is dropped from the context instead.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // archive other than delete
            T obj = Items[index];
            // Records who archived the row, from Authenticate.Instance.UserId, and when.
            obj.DeletedGUID = Authenticate.Instance.UserId;
            obj.DeletedDate = System.DateTime.Now;
            if (obj.EntityState == System.Data.Entity.EntityState.Added)
            {
                _context.DeleteObject(obj);
            }
            // RemoveFromList goes through BindingList.RemoveItem, so bound controls get the
            // ItemDeleted event.
            RemoveFromList(obj);
        }

        /// <summary>
        /// Like the base load, but rows with DeletedDate set are left out when reading from the
        /// context. A list passed in is used as given, archived rows included.
        /// </summary>
        protected override void LoadData(IEnumerable<T> list = null)
        {
            if (!_showData.HasValue)
            {
                _showData = CheckAuthenticate();
            }
            // Without view rights the current items stay and no Reset is raised.
            if (!_showData.Value) return;
            RaiseListChangedEvents = false;
            Items.Clear();
            // If no list specified, load all data from dbcontext
            if (list == null)
            {
                list = _context.GetObjectList<T>().Where(t => !t.DeletedDate.HasValue);
            }
            if (_viewFilter != null)
            {
                list = list.Where(_viewFilter).ToList();
            }
            // The Collection<T> cast reaches the non-virtual Add that calls InsertItem, bypassing
            // the AllowNew check in AuthenticateBindingList.Add.
            foreach (var t in list)
            {
                ((Collection<T>)this).Add(t);
            }
            RaiseListChangedEvents = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, 0));
        }
    }

    /// <summary>
    /// This binding list automatcally archive deleting entity instead of deleting.
    /// </summary>
    public class ArchivableBindingList<T> : EntityBindingList<T> where T : EntityObject, IArchiveObject
    {
        /// <summary>
        /// No view filter is passed, but one can still be set later through Filter.
        /// </summary>
        public ArchivableBindingList(ObjectContext context, IEnumerable<T> list = null)
            : base(context, null, list)
        {
        }

        /// <summary>
        /// Same archiving as above. The row stays in the context until SaveChanges, unless it was
        /// added and not saved yet.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // archive other than delete
            T obj = Items[index];
            obj.DeletedGUID = Authenticate.Instance.UserId;
            obj.DeletedDate = DateTime.Now;
            if (obj.EntityState == System.Data.Entity.EntityState.Added)
            {
                _context.DeleteObject(obj);
            }
            RemoveFromList(obj);
        }

        protected override void LoadData(IEnumerable<T> list = null)
        {
            RaiseListChangedEvents = false;
            Items.Clear();
            // If no list specified, load all data from dbcontext
            if (list == null)
            {
                // Archived rows are left out.
                list = _context.GetObjectList<T>().Where(t => !t.DeletedDate.HasValue);
            }
            if (_viewFilter != null)
            {
                // Not materialized, so the filter runs lazily as the loop enumerates.
                list = list.Where(_viewFilter);
            }
            foreach (var t in list)
            {
                // Goes through InsertItem, so a detached item is added to the context.
                this.Add(t);
            }
            RaiseListChangedEvents = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, 0));
        }
    }
}
