// Stand-in for the application's sign-in service, which is not part of this library. It holds the
// signed-in user's id and the rights granted to that user per entity type name; the example or a
// test signs the user in and grants the rights. It checks no password and talks to no server.
using System;
using System.Collections.Generic;

namespace Talmevik.Security
{
    public class Authenticate
    {
        private static readonly Authenticate _instance = new Authenticate();
        private readonly Dictionary<string, List<string>> _rights = new Dictionary<string, List<string>>();

        public static Authenticate Instance
        {
            get { return _instance; }
        }

        public Guid? UserId { get; private set; }

        /// <summary>
        /// Signs a user in; the rights of the previous user are dropped.
        /// </summary>
        public void SignIn(Guid userId)
        {
            UserId = userId;
            _rights.Clear();
        }

        public void Grant(string entityTypeName, params string[] rights)
        {
            _rights[entityTypeName] = new List<string>(rights);
        }

        public List<string> GetAuthenticateRights(string entityTypeName)
        {
            List<string> rights;
            return _rights.TryGetValue(entityTypeName, out rights) ? rights : new List<string>();
        }
    }
}
