// Stand-in Entity Framework 6 store provider: no EF6 provider that loads on every machine here is
// served, so this one hands the real work to SQLite through Microsoft.Data.Sqlite. It writes SQL
// only for the command trees that the library's jobs produce on the sample model (queries with
// filters, projections, joins, sorts and limits; inserts, updates and deletes; CurrentDateTime()).
// Every value goes in as a command parameter.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace SqliteProvider
{
    /// <summary>
    /// Registers the provider under its invariant name; set it with DbConfiguration.SetConfiguration
    /// before the first context is made.
    /// </summary>
    public class SqliteConfiguration : DbConfiguration
    {
        public const string ProviderName = "Microsoft.Data.Sqlite";

        public SqliteConfiguration()
        {
            SetProviderFactory(ProviderName, SqliteFactory.Instance);
            SetProviderServices(ProviderName, new SqliteProviderServices());
        }
    }

    public class SqliteProviderServices : DbProviderServices
    {
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The token is fixed and the connection is never read, whereas EF6's SQL Server
            // provider opens the connection and derives its token from the server version.
            return "sqlite";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new SqliteProviderManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var generator = new SqlGenerator();
            foreach (var parameter in commandTree.Parameters)
            {
                // Each parameter starts as DBNull with no store type or size, whereas EF6's SQL
                // Server provider types each parameter from the tree's TypeUsage and facets.
                generator.Parameters[parameter.Key] = DBNull.Value;
            }
            return new SqliteCommandDefinition(generator.Generate(commandTree), generator.Parameters);
        }
    }

    internal class SqliteCommandDefinition : DbCommandDefinition
    {
        private readonly string _sql;
        private readonly Dictionary<string, object> _parameters;

        public SqliteCommandDefinition(string sql, Dictionary<string, object> parameters)
        {
            _sql = sql;
            _parameters = parameters;
        }

        public override DbCommand CreateCommand()
        {
            var command = new SqliteCommand(_sql);
            foreach (var parameter in _parameters)
            {
                command.Parameters.Add(new SqliteParameter(parameter.Key, parameter.Value));
            }
            return command;
        }
    }

    /// <summary>
    /// The store types the sample model's SSDL uses.
    /// </summary>
    internal class SqliteProviderManifest : DbXmlEnabledProviderManifest
    {
        private const string Manifest =
            "<ProviderManifest Namespace='SQLite' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'><Types>" +
            "<Type Name='integer' PrimitiveTypeKind='Int32'/><Type Name='guid' PrimitiveTypeKind='Guid'/>" +
            "<Type Name='text' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength DefaultValue='2147483647' Constant='true'/>" +
            "<Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>" +
            "<Type Name='datetime' PrimitiveTypeKind='DateTime'><FacetDescriptions><Precision DefaultValue='7' Constant='true'/>" +
            "</FacetDescriptions></Type>" +
            "</Types></ProviderManifest>";

        public SqliteProviderManifest() : base(XmlReader.Create(new StringReader(Manifest))) { }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var kind = ((PrimitiveType)storeType.EdmType).PrimitiveTypeKind;
            // Store facets are dropped and the primitive type's default usage is returned, whereas
            // EF6's SQL Server manifest carries facets such as MaxLength over.
            return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(kind));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            return TypeUsage.CreateDefaultTypeUsage(GetStoreTypes().First(t => t.PrimitiveTypeKind == kind));
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // This gives no store schema definition or mapping, unlike EF6's SQL Server manifest,
            // which returns XML readers for those information types.
            return null;
        }
    }

    /// <summary>
    /// Each relational node becomes its own SELECT, bound under its variable name. A row within a
    /// row (a join's inputs) is flattened into columns named by the path, Extent1_Id, so a
    /// reference Join1.Extent1.Id reads as "Join1"."Extent1_Id".
    /// </summary>
    internal class SqlGenerator
    {
        public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

        private static readonly Dictionary<DbExpressionKind, string> Operators = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, " = " }, { DbExpressionKind.NotEquals, " <> " },
            { DbExpressionKind.LessThan, " < " }, { DbExpressionKind.LessThanOrEquals, " <= " },
            { DbExpressionKind.GreaterThan, " > " }, { DbExpressionKind.GreaterThanOrEquals, " >= " },
            { DbExpressionKind.And, " AND " }, { DbExpressionKind.Or, " OR " },
        };

        public string Generate(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                return Select(query.Query);
            }
            var modification = (DbModificationCommandTree)tree;
            string table = Quote(((DbScanExpression)modification.Target.Expression).Target.Name);
            string alias = Quote(modification.Target.VariableName);
            string sql, where;
            DbExpression returning = null;
            var insert = tree as DbInsertCommandTree;
            var update = tree as DbUpdateCommandTree;
            if (insert != null)
            {
                var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                sql = "INSERT INTO " + table + " (" + string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))) +
                    ") VALUES (" + string.Join(", ", clauses.Select(c => Scalar(c.Value))) + ")";
                where = "rowid = last_insert_rowid()";
                returning = insert.Returning;
            }
            else if (update != null)
            {
                where = Scalar(update.Predicate);
                sql = "UPDATE " + table + " AS " + alias + " SET " + string.Join(", ", update.SetClauses.Cast<DbSetClause>()
                    .Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Scalar(c.Value))) + " WHERE " + where;
                returning = update.Returning;
            }
            else
            {
                where = Scalar(((DbDeleteCommandTree)tree).Predicate);
                sql = "DELETE FROM " + table + " AS " + alias + " WHERE " + where;
            }
            if (returning != null)
            {
                sql += "; SELECT " + Columns(returning) + " FROM " + table + " AS " + alias + " WHERE " + where;
            }
            return sql;
        }

        private string Select(DbExpression e)
        {
            var scan = e as DbScanExpression;
            if (scan != null) return "SELECT * FROM " + Quote(scan.Target.Name);
            var filter = e as DbFilterExpression;
            if (filter != null) return "SELECT * FROM " + From(filter.Input) + " WHERE " + Scalar(filter.Predicate);
            var project = e as DbProjectExpression;
            if (project != null) return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
            var sort = e as DbSortExpression;
            if (sort != null)
            {
                return "SELECT * FROM " + From(sort.Input) + " ORDER BY " +
                    string.Join(", ", sort.SortOrder.Select(c => Scalar(c.Expression) + (c.Ascending ? "" : " DESC")));
            }
            var limit = e as DbLimitExpression;
            if (limit != null) return Select(limit.Argument) + " LIMIT " + Scalar(limit.Limit);
            var join = e as DbJoinExpression;
            if (join != null)
            {
                string kind = join.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " INNER JOIN ";
                return "SELECT " + JoinColumns(join.Left) + ", " + JoinColumns(join.Right) + " FROM " + From(join.Left) + kind +
                    From(join.Right) + " ON " + Scalar(join.JoinCondition);
            }
            // A collection of one element, such as {CurrentDateTime()}.
            var single = e as DbNewInstanceExpression;
            if (single != null && single.Arguments.Count == 1) return "SELECT " + Columns(single.Arguments[0]);
            throw new NotSupportedException("SQLite stand-in: no SQL for " + e.ExpressionKind);
        }

        private string From(DbExpressionBinding binding)
        {
            var scan = binding.Expression as DbScanExpression;
            string source = scan != null ? Quote(scan.Target.Name) : "(" + Select(binding.Expression) + ")";
            return source + " AS " + Quote(binding.VariableName);
        }

        private string JoinColumns(DbExpressionBinding binding)
        {
            var element = ((CollectionType)binding.Expression.ResultType.EdmType).TypeUsage.EdmType;
            return string.Join(", ", Names(element, "").Select(name =>
                Quote(binding.VariableName) + "." + Quote(name) + " AS " + Quote(binding.VariableName + "_" + name)));
        }

        private static IEnumerable<string> Names(EdmType type, string prefix)
        {
            foreach (var property in ((StructuralType)type).Members.OfType<EdmProperty>())
            {
                var inner = property.TypeUsage.EdmType;
                var names = inner is PrimitiveType ? new[] { prefix + property.Name } : Names(inner, prefix + property.Name + "_");
                foreach (var name in names) yield return name;
            }
        }

        private string Columns(DbExpression e)
        {
            var row = e as DbNewInstanceExpression;
            if (row == null || !(row.ResultType.EdmType is RowType)) return Scalar(e) + " AS " + Quote("Value");
            var properties = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", row.Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(properties[i].Name)));
        }

        private string Scalar(DbExpression e)
        {
            var property = e as DbPropertyExpression;
            if (property != null)
            {
                string path = property.Property.Name;
                var instance = property.Instance;
                for (var inner = instance as DbPropertyExpression; inner != null; inner = instance as DbPropertyExpression)
                {
                    path = inner.Property.Name + "_" + path;
                    instance = inner.Instance;
                }
                return Quote(((DbVariableReferenceExpression)instance).VariableName) + "." + Quote(path);
            }
            var constant = e as DbConstantExpression;
            if (constant != null)
            {
                string name = "p" + Parameters.Count;
                Parameters[name] = constant.Value;
                return "@" + name;
            }
            var parameter = e as DbParameterReferenceExpression;
            if (parameter != null) return "@" + parameter.ParameterName;
            if (e is DbNullExpression) return "NULL";
            if (e.ExpressionKind == DbExpressionKind.IsNull) return "(" + Scalar(((DbIsNullExpression)e).Argument) + " IS NULL)";
            if (e.ExpressionKind == DbExpressionKind.Not) return "(NOT " + Scalar(((DbNotExpression)e).Argument) + ")";
            if (e.ExpressionKind == DbExpressionKind.Cast) return Scalar(((DbCastExpression)e).Argument);
            var binary = e as DbBinaryExpression;
            if (binary != null && Operators.ContainsKey(e.ExpressionKind))
            {
                return "(" + Scalar(binary.Left) + Operators[e.ExpressionKind] + Scalar(binary.Right) + ")";
            }
            var @case = e as DbCaseExpression;
            if (@case != null)
            {
                return "CASE" + string.Concat(@case.When.Select((w, i) => " WHEN " + Scalar(w) + " THEN " + Scalar(@case.Then[i]))) +
                    " ELSE " + Scalar(@case.Else) + " END";
            }
            var function = e as DbFunctionExpression;
            if (function != null && function.Function.Name == "CurrentDateTime") return "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')";
            throw new NotSupportedException("SQLite stand-in: no SQL for " + e.ExpressionKind);
        }

        private static string Quote(string name)
        {
            return "\"" + name + "\"";
        }
    }
}
