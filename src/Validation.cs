/*
 * Collects broken validation rules as descriptions; BrokenRuleCollection.ToString writes one
 * description per line, each ending with a line break, and gives an empty string when the
 * collection is empty.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace Talmevik.EFExtension
{
    public class BrokenRule
    {
        private string _description;
        public string Description
        { 
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public BrokenRule(string description)
        {
            this._description = description;
        }
    }

    public class BrokenRuleCollection : List<BrokenRule>
    {
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var rule in this.ToList())
            {
                sb.AppendLine(rule.Description);
            }
            return sb.ToString();
        }
    }
}
