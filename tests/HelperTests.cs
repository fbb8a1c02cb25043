/*
 * xUnit tests of the library's helper extensions on the sample model and its SQLite store. They
 * cover entity set names, model metadata, expression-based Include, related ends and their keys,
 * many-to-many detection, copying reference keys, BuildContainsExpression, the store clock and
 * Ultilities.CopyEntity. Each test uses the base's Context and its Ann, Bob and Sales entities.
 * Tests that need an untouched load open their own SampleContext on DatabasePath, so nothing is
 * tracked beforehand.
 */
using System;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using Sample;
using Xunit;

namespace Talmevik.EFExtension.Tests
{
    public class HelperTests : StoreTest
    {
        [Fact]
        public void EntitySetNameComesFromTheKeyOrTheRootTypesSet()
        {
            // A new Department has no key, so its set name comes from its type; Manager has no set
            // of its own and gets its root type's set, People.
            Assert.Equal("People", Ann.EntitySetName(Context));
            Assert.Equal("Departments", new Department().EntitySetName(Context));
            Assert.Equal("People", new Manager().EntitySetName(Context));
        }

        [Fact]
        public void MetadataListsEntityTypesAndOnlyDerivedOnesAsInherited()
        {
            Assert.Equal(new[] { "Department", "Manager", "Person" }, Context.GetEntityTypes().OrderBy(n => n));
            // Only Manager has a base entity type, so it alone is listed as inherited.
            Assert.Equal(new[] { "Manager" }, Context.GetInheritTypes());
        }

        [Fact]
        public void IncludeLoadsTheRelatedEntities()
        {
            // A fresh context ensures the departments arrive through Include rather than from
            // entities already tracked.
            using (var context = new SampleContext(DatabasePath))
            {
                var people = context.CreateObjectSet<Person>().Include(p => p.Department).ToList();
                Assert.All(people, p => Assert.Equal("Sales", p.Department.Name));
            }
            using (var context = new SampleContext(DatabasePath))
            {
                // The path reaches People through First(), yet IsLoaded expects the whole People
                // collection to be loaded, not just one person.
                var ann = context.CreateObjectSet<Person>().Include(p => p.Department.People.First()).First(p => p.Name == "Ann");
                Assert.True(ann.Department.People.IsLoaded);
                Assert.Equal(new[] { "Ann", "Bob" }, ann.Department.People.Select(p => p.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void IncludeRefusesOtherExpressions()
        {
            var people = Context.CreateObjectSet<Person>();
            // Only member paths are accepted: a method call on a scalar property and a
            // null-coalescing expression both throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => people.Include(p => p.Name.Substring(1)));
            Assert.Throws<InvalidOperationException>(() => people.Include(p => p.Department ?? new Department()));
        }

        [Fact]
        public void RelatedEndsAreSearchedAndTheirKeysSet()
        {
            // Contains matches on EntityKey: Sales.People holds Ann's key, while Ann's
            // DepartmentReference holds the key of Sales, not Ann's.
            Assert.True(Sales.People.Contains(Ann.EntityKey));
            Assert.False(Ann.DepartmentReference.Contains(Ann.EntityKey));
            Assert.True(Ann.DepartmentReference.IsEntityReference());
            Assert.False(Sales.People.IsEntityReference());

            var cid = new Person { Name = "Cid" };
            // Setting only the reference's key, with no department object loaded, is enough for
            // the save to store Sales.Id in DepartmentId.
            cid.DepartmentReference.SetEntityKey(Sales.EntityKey);
            Assert.Equal(Sales.EntityKey, cid.DepartmentReference.GetEntityKey());
            Context.AddObject("People", cid);
            Context.SaveChanges();
            Assert.Equal(Sales.Id, Stored().Single(p => p.Name == "Cid").DepartmentId);
        }

        [Fact]
        public void IsManyToManyOnlyWhenEveryEndIsMany()
        {
            var workspace = Context.MetadataWorkspace;
            // PersonDepartment has a ZeroOrOne end, so it is not many-to-many; Friends is built in
            // memory with both ends Many to give the true case.
            Assert.False(workspace.GetItem<AssociationType>("Sample.PersonDepartment", DataSpace.CSpace).IsManyToMany());
            var person = workspace.GetItem<EntityType>("Sample.Person", DataSpace.CSpace).GetReferenceType();
            Func<string, AssociationEndMember> end = name =>
                AssociationEndMember.Create(name, person, RelationshipMultiplicity.Many, OperationAction.None, null);
            var friends = AssociationType.Create("Friends", "Sample", false, DataSpace.CSpace, end("A"), end("B"), null, null);
            Assert.True(friends.IsManyToMany());
        }

        [Fact]
        public void ApplyReferencePropertyChangesCopiesTheReferenceKeys()
        {
            var support = new Department { Name = "Support" };
            Context.AddObject("Departments", support);
            Context.SaveChanges();
            var changed = new Person();
            // changed is never attached to the context; only its reference key is copied onto Ann,
            // and the save stores the Support department's id.
            changed.DepartmentReference.EntityKey = support.EntityKey;
            Ann.ApplyReferencePropertyChanges(changed);
            Context.SaveChanges();
            Assert.Equal(support.Id, Stored().Single(p => p.Name == "Ann").DepartmentId);
        }

        [Fact]
        public void BuildContainsExpressionFiltersInTheStore()
        {
            var people = Context.CreateObjectSet<Person>();
            var names = Ultilities.BuildContainsExpression<Person, string>(p => p.Name, new[] { "Bob", "Zed" });
            // Of "Bob" and "Zed" only Bob exists, so one row comes back; an empty list matches
            // nothing, and a null selector or null list throws ArgumentNullException.
            Assert.Equal(new[] { Bob }, people.Where(names).ToList());
            Assert.Empty(people.Where(Ultilities.BuildContainsExpression<Person, string>(p => p.Name, new string[0])).ToList());
            Assert.Throws<ArgumentNullException>(() => Ultilities.BuildContainsExpression<Person, string>(null, new[] { "Bob" }));
            Assert.Throws<ArgumentNullException>(() => Ultilities.BuildContainsExpression<Person, string>(p => p.Name, null));
        }

        [Fact]
        public void GetServerDateTimeReadsTheStoresClock()
        {
            // The store's clock must be within one minute of the test machine's local time, in
            // either direction.
            Assert.InRange(Context.GetServerDateTime(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void CopyEntityCopiesScalarsAndKeysOnlyWhenAsked()
        {
            var copy = Ultilities.CopyEntity(Ann);
            // By default the copy keeps Name and DepartmentId but has Id 0 and no Department
            // object; passing true copies Id as well.
            Assert.Equal(new object[] { 0, "Ann", Sales.Id, null }, new object[] { copy.Id, copy.Name, copy.DepartmentId, copy.Department });
            Assert.Equal(Ann.Id, Ultilities.CopyEntity(Ann, true).Id);
        }
    }
}
