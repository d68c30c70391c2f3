/*
 * Forms a tree of areas: each node has an id, name, level, note, the UpperId of its parent, and a
 * list of child nodes.
 */
using System.Collections.Generic;

namespace DrareVik.Client.Database.Entity.ValueObject
{
    public class AreaNode
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int Level { get; set; }

        public int UpperId { get; set; }

        public string Note { get; set; }

        public List<AreaNode> Children { get; set; }

        /// <summary>
        /// Children starts as an empty list, so child nodes can be added without a null check.
        /// </summary>
        public AreaNode()
        {
            Children = new List<AreaNode>();
        }



    }

}
