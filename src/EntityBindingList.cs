/*
 * Keeps a BindingList in step with an Entity Framework ObjectContext: inserting a detached item
 * adds it to the context, removing an item deletes it from the context, and SaveChanges passes
 * through to the context. LoadData refills the list through BuildItemList, from a supplied
 * sequence or from the context, narrowed by the view filter, and raises a single Reset.
 * RejectAllChanges restores modified and deleted entities of type T, discards added ones, then
 * reloads.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Collections.Generic;

namespace Talmevik.EFExtension
{
    /// <summary>
    /// Provide 2-way binding for Entity Framework Object
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class EntityBindingList<T> : BindingList<T>, ISupportDataEdit where T : EntityObject
    {
        protected ObjectContext _context;
        protected Func<T, bool> _viewFilter;

        public Func<T, bool> Filter
        {
            get
            {
                return _viewFilter;
            }
            set
            {
                // Changing the filter reloads at once from the context, not from any list first
                // passed to the constructor.
                _viewFilter = value;
                LoadData();
            }
        }

        public EntityBindingList(ObjectContext context, Func<T, bool> viewFilter = null, IEnumerable<T> list = null)
        {
            _viewFilter = viewFilter;
            _context = context;
            // LoadData is virtual, so a subclass override runs here, before that subclass's
            // constructor body.
            LoadData(list);
        }

        /// <summary>
        /// Automatically delete item from ObjectContext
        /// </summary>
        /// <param name="index"></param>
        protected override void RemoveItem(int index)
        {
            T obj = Items[index];
            // Detached items have nothing to delete in the context; for the others the deletion
            // reaches the database on SaveChanges.
            if (obj.EntityState != System.Data.Entity.EntityState.Detached)
            {
                _context.DeleteObject(obj);
            }
            base.RemoveItem(index); // need to invoke to update List and fire ItemChanged event.
        }

        /// <summary>
        /// Automatically add item to ObjectContext
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void InsertItem(int index, T item)
        {
            // add detached objects only.
            // If not detached, users must do the thing themselves
            if (item.EntityState == System.Data.Entity.EntityState.Detached)
            {
                _context.AddObject(item.EntitySetName(_context), item);
            }
            base.InsertItem(index, item);
        }

        public virtual void SaveChanges()
        {
            _context.SaveChanges();
        }

        protected virtual void LoadData(IEnumerable<T> list = null)
        {
            // Events are off while refilling so bound controls get one Reset instead of an event
            // per row; Items.Clear works on the inner list, so cleared rows are not deleted from
            // the context.
            RaiseListChangedEvents = false;
            Items.Clear();
            BuildItemList(list);
            RaiseListChangedEvents = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, 0));
        }

        protected virtual void BuildItemList(IEnumerable<T> list)
        {
            // If no list specified, load all data from dbcontext
            if (list == null)
            {
                list = _context.GetObjectList<T>();
            }
            if (_viewFilter != null)
            {
                list = list.Where(_viewFilter).ToList();
            }
            foreach (var t in list)
            {
                // Add goes through InsertItem, so entities already tracked are only listed, while
                // detached ones in a supplied list are also added to the context.
                this.Add(t);
            }
        }

        public virtual void RejectAllChanges()
        {
            // Store values are restored before added entities are removed, and the reload then
            // rebuilds the list from the context rather than from any supplied list.
            RestoreChangeOrDeletedEntities();
            RejectNewEntities();
            LoadData();
        }

        public void CancelChanges()
        {
            RejectAllChanges();
        }

        protected virtual void RestoreChangeOrDeletedEntities()
        {
            var entities = _context.GetAllEntities(
                System.Data.Entity.EntityState.Deleted
                | System.Data.Entity.EntityState.Modified
                ).OfType<T>();
            foreach (var e in entities)
            {
                _context.Refresh(RefreshMode.StoreWins, e);
            }
        }

        public bool HasChanges
        {
            get
            {
                var entities = _context.GetAllEntities(
                    System.Data.Entity.EntityState.Added
                    | System.Data.Entity.EntityState.Deleted
                    | System.Data.Entity.EntityState.Modified
                    ).OfType<T>();
                // Only entities of type T count, so pending changes to other entity types in the
                // same context give false.
                return entities.Count() > 0;
            }
        }

        protected virtual void RejectNewEntities()
        {
            var entities = _context.GetAllEntities(
                System.Data.Entity.EntityState.Added
                ).OfType<T>();
            foreach (var e in entities)
            {
                // Deleting an entity in the Added state detaches it from the context, so it is
                // never written.
                _context.DeleteObject(e);
            }
        }

        public void Refesh()
        {
            LoadData();
        }

        public void RemoveFromList(T item)
        {
            // Calls the base removal directly, skipping the override, so the item leaves the list
            // and bound controls get ItemDeleted, but the context is left untouched.
            base.RemoveItem(this.IndexOf(item));
        }
    }
}
