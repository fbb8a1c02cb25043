using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sample;
using Talmevik.Security;
using Xunit;

// The sign-in stand-in is one instance for the whole run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talmevik.EFExtension.Tests
{
    /// <summary>
    /// A fresh SQLite file per test holding the department Sales with Ann and Bob, a context over
    /// it, and a signed-in user with no rights yet.
    /// </summary>
    public abstract class StoreTest : IDisposable
    {
        protected readonly string DatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        protected readonly Guid UserId = Guid.NewGuid();
        protected readonly SampleContext Context;
        protected readonly Department Sales = new Department { Name = "Sales" };
        protected readonly Person Ann, Bob;

        protected StoreTest()
        {
            SampleContext.CreateTables(DatabasePath);
            Authenticate.Instance.SignIn(UserId);
            Context = new SampleContext(DatabasePath);
            Ann = new Person { Name = "Ann", Department = Sales };
            Bob = new Person { Name = "Bob", Department = Sales };
            Context.AddObject("People", Ann);
            Context.AddObject("People", Bob);
            Context.SaveChanges();
        }

        /// <summary>
        /// The people in the database, read through a new context.
        /// </summary>
        protected List<Person> Stored()
        {
            using (var context = new SampleContext(DatabasePath))
            {
                return context.CreateObjectSet<Person>().ToList().OrderBy(p => p.Id).ToList();
            }
        }

        public void Dispose()
        {
            Context.Dispose();
            File.Delete(DatabasePath);
        }
    }
}
