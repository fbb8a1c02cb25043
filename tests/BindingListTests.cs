/*
 * xUnit tests of the three kinds of binding list against the store that the StoreTest base
 * supplies. The assertions expect that store to hold Ann and Bob at the start. EntityBindingList
 * is checked for saving adds and deletes, for RejectAllChanges, for filters and a given item list,
 * and for RemoveFromList. AuthenticateBindingList is checked for loading and locking according to
 * the rights granted on "Person". Both archivable lists go through one shared routine that checks
 * rows are archived instead of deleted.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Sample;
using Talmevik.Security;
using Xunit;

namespace Talmevik.EFExtension.Tests
{
    public class EntityBindingListTests : StoreTest
    {
        [Fact]
        public void AddedItemsAreSavedAndRemovedItemsDeleted()
        {
            var list = new EntityBindingList<Person>(Context);
            Assert.Equal(new[] { Ann, Bob }, list);
            Assert.False(list.HasChanges);
            var cid = new Person { Name = "Cid" };
            list.Add(cid);
            list.Remove(Bob);
            Assert.True(list.HasChanges);
            list.SaveChanges();
            Assert.False(list.HasChanges);
            Assert.Equal(new[] { "Ann", "Cid" }, Stored().Select(p => p.Name));
        }

        [Fact]
        public void RejectAllChangesRestoresModifiedAndDeletedRowsAndDropsAddedOnes()
        {
            var list = new EntityBindingList<Person>(Context);
            var cid = new Person { Name = "Cid" };
            list.Add(cid);
            Ann.Name = "Anna";
            list.Remove(Bob);
            list.RejectAllChanges();
            Assert.False(list.HasChanges);
            Assert.Equal("Ann", Ann.Name);
            Assert.Equal(new[] { Ann, Bob }, list);
            // Cid was added before the reject, so rejecting must detach it rather than leave it in
            // a Deleted state.
            Assert.Equal(System.Data.Entity.EntityState.Detached, cid.EntityState);
        }

        [Fact]
        public void FilterReloadsThroughTheFilterAndAGivenListIsUsedAsGiven()
        {
            // The third argument supplies the items, so the list shows only Bob although the store
            // has two rows; setting Filter then reloads from the store.
            var list = new EntityBindingList<Person>(Context, null, new[] { Bob });
            Assert.Equal(new[] { Bob }, list);
            list.Filter = p => p.Name == "Ann";
            Assert.Equal(new[] { Ann }, list);
        }

        [Fact]
        public void RemoveFromListLeavesTheEntityInTheContext()
        {
            var list = new EntityBindingList<Person>(Context);
            // RemoveFromList only drops Bob from the list, so the save writes no delete and both
            // rows remain.
            list.RemoveFromList(Bob);
            Assert.Equal(new[] { Ann }, list);
            list.SaveChanges();
            Assert.Equal(2, Stored().Count);
        }
    }

    public class AuthenticateBindingListTests : StoreTest
    {
        [Fact]
        public void WithoutRightsNothingLoadsAndAllIsLocked()
        {
            var list = new AuthenticateBindingList<Person>(Context);
            Assert.Empty(list);
            // With no rights granted, the list loads empty and AllowEdit, AllowNew and AllowRemove
            // are all false; the archivable list also loads nothing.
            Assert.False(list.AllowEdit || list.AllowNew || list.AllowRemove);
            Assert.Empty(new ArchivableEntityBindingList<Person>(Context));
        }

        [Fact]
        public void ViewRightLoadsReadOnly()
        {
            Authenticate.Instance.Grant("Person", "view");
            var list = new AuthenticateBindingList<Person>(Context);
            Assert.Equal(new[] { Ann, Bob }, list);
            list.Add(new Person { Name = "Cid" });
            // With only "view" granted the Add is ignored, so Count stays 2, and SaveChanges
            // throws.
            Assert.Equal(2, list.Count);
            Assert.Throws<InvalidOperationException>(() => list.SaveChanges());
        }

        [Fact]
        public void EditRightAllowsChangesThatAreSaved()
        {
            Authenticate.Instance.Grant("Person", "edit");
            var list = new AuthenticateBindingList<Person>(Context);
            list.Add(new Person { Name = "Cid" });
            list.Remove(Ann);
            list.SaveChanges();
            Assert.Equal(new[] { "Bob", "Cid" }, Stored().Select(p => p.Name));
        }
    }

    public class ArchivableBindingListTests : StoreTest
    {
        [Fact]
        public void RemovingArchivesTheRowInsteadOfDeletingIt()
        {
            Authenticate.Instance.Grant("Person", "edit");
            // Both runs share one Context, so the second list starts from what the first one
            // saved; list[0] is then a row that has not been archived yet.
            Archive(context => new ArchivableBindingList<Person>(context));
            Archive(context => new ArchivableEntityBindingList<Person>(context));
        }

        private void Archive(Func<SampleContext, ISupportDataEdit> open)
        {
            var list = open(Context);
            var person = (Person)list[0];
            // The value -1 lets the assertion prove that an ItemDeleted event fired, reporting
            // index 0.
            var deleted = -1;
            list.ListChanged += (sender, e) => { if (e.ListChangedType == ListChangedType.ItemDeleted) deleted = e.NewIndex; };
            list.RemoveAt(0);
            Assert.Equal(0, deleted);
            // A row added and removed before saving is not written.
            list.RemoveAt(list.Add(new Person { Name = "Cid" }));
            list.SaveChanges();
            Assert.DoesNotContain(Stored(), p => p.Name == "Cid");
            var stored = Stored().Single(p => p.Id == person.Id);
            Assert.Equal(UserId, stored.DeletedGUID);
            // DeletedDate must fall within the last minute, in local time.
            Assert.InRange(stored.DeletedDate.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
            // A fresh context reloads from the store, which shows the archived row is left out on
            // load and not merely removed from the first list.
            using (var context = new SampleContext(DatabasePath))
            {
                Assert.DoesNotContain(open(context).Cast<Person>(), p => p.Id == person.Id);
            }
        }
    }
}
