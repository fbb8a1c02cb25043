/*
 * Runs the library's binding lists end to end against a SQLite file. It creates the tables, signs
 * in a new random user and grants that user view and edit rights on Person. One context then adds
 * a department and three people, saves them, removes Bob through the archivable list and saves
 * again. A second context preloads people with their departments, prints each person the
 * archivable list yields, then prints the store's clock.
 */
using System;
using System.Linq;
using Talmevik.EFExtension;
using Talmevik.Security;

namespace Sample
{
    /// <summary>
    /// Adds a few rows through the library's binding lists, archives one, then reads back what
    /// still loads. Usage: Example [database file], example.db by default.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : "example.db";
            SampleContext.CreateTables(path);
            Authenticate.Instance.SignIn(Guid.NewGuid());
            // The rights must be granted before any list is built: without them an archivable list
            // loads nothing.
            Authenticate.Instance.Grant("Person", AuthenticateBindingList<Person>.ViewRight, AuthenticateBindingList<Person>.EditRight);

            using (var context = new SampleContext(path))
            {
                var departments = new EntityBindingList<Department>(context);
                var sales = new Department { Name = "Sales" };
                departments.Add(sales);
                var people = new ArchivableEntityBindingList<Person>(context);
                people.Add(new Person { Name = "Ann", Department = sales });
                people.Add(new Person { Name = "Bob", Department = sales });
                people.Add(new Manager { Name = "Carl", Department = sales });
                departments.SaveChanges();
                people.RemoveAt(people.IndexOf(people.First(p => p.Name == "Bob")));
                people.SaveChanges();
            }

            using (var context = new SampleContext(path))
            {
                // This preloads each person's department into the new context, so the print loop
                // below finds person.Department set rather than null.
                context.CreateObjectSet<Person>().Include(p => p.Department).ToList();
                foreach (var person in new ArchivableEntityBindingList<Person>(context))
                {
                    Console.WriteLine("{0} {1} ({2}) in {3}", person.Id, person.Name, person.GetType().Name, person.Department.Name);
                }
                Console.WriteLine("Store time: {0:yyyy-MM-dd HH:mm:ss}", context.GetServerDateTime());
            }
        }
    }
}
