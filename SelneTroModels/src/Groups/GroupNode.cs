using System.Collections.Generic;

namespace SelneTro.Models.Groups
{
    /// <summary>
    /// A group of the template grouping config, with its sub-groups.
    /// </summary>
    public class GroupNode
    {
        public string GroupName { get; set; }
        public MaterialType MaterialType { get; set; }
        public List<GroupNode> SubGroupNodes { get; set; } = new List<GroupNode>();
    }
}
