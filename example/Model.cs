/*
 * Maps the sample entities onto EF's attribute-based object model. The assembly attributes declare
 * an EDM schema and one PersonDepartment relationship, linking zero or one Department to many
 * Person entities. Each entity class maps its fields with EdmScalarProperty. Every setter goes
 * through SampleEntity.Set, which wraps the field write in ReportPropertyChanging and
 * ReportPropertyChanged so the context's change tracking records it. Both navigation sides read
 * the same relationship from the entity's RelationshipManager, by the name
 * "Sample.PersonDepartment" and the role names "Department" and "Person".
 */
using System;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.CompilerServices;
using Talmevik.EFExtension;

[assembly: EdmSchema]
[assembly: EdmRelationship("Sample", "PersonDepartment", "Department", RelationshipMultiplicity.ZeroOrOne, typeof(Sample.Department),
    "Person", RelationshipMultiplicity.Many, typeof(Sample.Person), true)]

namespace Sample
{
    /// <summary>
    /// Reports each property change to the context, as EntityObject change tracking needs.
    /// </summary>
    public abstract class SampleEntity : EntityObject
    {
        protected RelationshipManager Relationships
        {
            // EntityObject exposes its RelationshipManager only through its explicit
            // IEntityWithRelationships implementation, hence the cast.
            get { return ((IEntityWithRelationships)this).RelationshipManager; }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Name setter reports
        /// "Name". Changing must come before the write so tracking can take the original value
        /// first. A value equal to the old one is still reported.
        /// </summary>
        protected void Set<TValue>(ref TValue field, TValue value, [CallerMemberName] string property = null)
        {
            ReportPropertyChanging(property);
            field = value;
            ReportPropertyChanged(property);
        }
    }

    [EdmEntityType(NamespaceName = "Sample", Name = "Department")]
    public class Department : SampleEntity
    {
        private int _id;
        private string _name;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public int Id { get { return _id; } set { Set(ref _id, value); } }

        [EdmScalarProperty]
        public string Name { get { return _name; } set { Set(ref _name, value); } }

        [EdmRelationshipNavigationProperty("Sample", "PersonDepartment", "Person")]
        public EntityCollection<Person> People
        {
            get { return Relationships.GetRelatedCollection<Person>("Sample.PersonDepartment", "Person"); }
        }
    }

    /// <summary>
    /// Archivable: removing a person from an archivable list stamps DeletedDate and DeletedGUID.
    /// </summary>
    [EdmEntityType(NamespaceName = "Sample", Name = "Person")]
    public class Person : SampleEntity, IArchiveObject
    {
        private int _id;
        private string _name;
        private int? _departmentId;
        private DateTime? _deletedDate;
        private Guid? _deletedGuid;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public int Id { get { return _id; } set { Set(ref _id, value); } }

        [EdmScalarProperty]
        public string Name { get { return _name; } set { Set(ref _name, value); } }

        [EdmScalarProperty]
        public int? DepartmentId { get { return _departmentId; } set { Set(ref _departmentId, value); } }

        [EdmScalarProperty]
        public DateTime? DeletedDate { get { return _deletedDate; } set { Set(ref _deletedDate, value); } }

        [EdmScalarProperty]
        public Guid? DeletedGUID { get { return _deletedGuid; } set { Set(ref _deletedGuid, value); } }

        [EdmRelationshipNavigationProperty("Sample", "PersonDepartment", "Department")]
        public Department Department
        {
            // This returns DepartmentReference.Value, which is null while the related department
            // is not loaded into the context.
            get { return DepartmentReference.Value; }
            set { DepartmentReference.Value = value; }
        }

        public EntityReference<Department> DepartmentReference
        {
            get { return Relationships.GetRelatedReference<Department>("Sample.PersonDepartment", "Department"); }
        }
    }

    /// <summary>
    /// Manager adds no members; as a Person subtype it is stored in Person's entity set, which is
    /// People in the tests.
    /// </summary>
    [EdmEntityType(NamespaceName = "Sample", Name = "Manager")]
    public class Manager : Person
    {
    }
}
