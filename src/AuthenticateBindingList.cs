/*
 * Gates an entity binding list on the current user's rights for the entity type. CheckAuthenticate
 * reads the rights named after T, sets AllowEdit, AllowNew and AllowRemove from the edit right,
 * and decides whether rows are shown. LoadData caches that decision, SaveChanges refuses to save
 * unless all three flags are set, and Add ignores items when AllowNew is false.
 */
using Talmevik.Security;
using System;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;

namespace Talmevik.EFExtension
{
    public class AuthenticateBindingList<T> : EntityBindingList<T> where T : EntityObject
    {
        public const String EditRight = "edit";
        public const String ViewRight = "view";

        protected bool? _showData;

        public AuthenticateBindingList(ObjectContext ctx, Func<T, bool> viewFilter = null, System.Collections.Generic.IEnumerable<T> list = null)
            : base(ctx, viewFilter, list) { }

        protected virtual bool CheckAuthenticate()
        {
            var name = typeof(T).Name;
            var rights = Authenticate.Instance.GetAuthenticateRights(name);
            // With no rights at all the list is read-only and no data is shown; the view right
            // alone shows rows without allowing changes.
            if (rights.Count > 0)
            {
                AllowEdit = rights.Contains(EditRight);
                AllowNew = rights.Contains(EditRight);
                AllowRemove = rights.Contains(EditRight);
                return rights.Contains(ViewRight) || rights.Contains(EditRight);
            }
            else
            {
                AllowEdit = false;
                AllowNew = false;
                AllowRemove = false;
                return false;
            }
        }

        protected override void LoadData(System.Collections.Generic.IEnumerable<T> list = null)
        {
            // The check runs once per instance, on the first load, which happens inside the base
            // constructor; later reloads reuse the cached answer.
            if (!_showData.HasValue)
            {
                _showData = CheckAuthenticate();
            }
            if (_showData.Value) base.LoadData(list);
        }

        public override void SaveChanges()
        {
            if (!AllowEdit || !AllowNew || !AllowRemove)
            {
                string name = typeof(T).Name;
                throw new InvalidOperationException("Current user is not allow to change " + name);
            }
            base.SaveChanges();
        }

        public new void Add(T t)
        {
            if (AllowNew)
            {
                base.Add(t);
            }
        }
    }
}
