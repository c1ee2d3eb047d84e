/*
 * Extension methods that move through a CollectionView's tree using only its GetParent,
 * GetIndexOfChild, GetChildCount and GetChildAt methods. They give a node's depth, its next and
 * previous siblings, and its first and last child, returning null when no such node exists.
 */
namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// Tree helpers
    /// </summary>
    internal static class TreeModelUtil
    {
        /// <summary>
        /// Get the node depth
        /// </summary>
        public static int GetDepth(this CollectionView model, object node)
        {
            int depth = 0;
            // Counts the ancestors up to a node with no parent, so a root node has depth 0 and a
            // child of a root has depth 1.
            while (model.GetParent(node) != null)
            {
                node = model.GetParent(node);
                depth++;
            }
            return depth;
        }

        /// <summary>
        /// Get the following sibling
        /// </summary>
        public static object GetSibling(this CollectionView model, object node)
        {
            object parent = model.GetParent(node);
            int index = model.GetIndexOfChild(parent, node);
            // The last child has no following sibling, so null is returned for it.
            if (index + 1 < model.GetChildCount(parent))
            {
                return model.GetChildAt(parent, index + 1);
            }
            return null;
        }

        /// <summary>
        /// Get the preceding sibling
        /// </summary>
        public static object GetUpSibling(this CollectionView model, object node)
        {
            object parent = model.GetParent(node);
            int index = model.GetIndexOfChild(parent, node);
            // Index 0 is the first child, which has no preceding sibling.
            if (index != 0)
            {
                return model.GetChildAt(parent, index - 1);
            }
            return null;
        }

        /// <summary>
        /// Get the last child
        /// </summary>
        public static object GetLastChild(this CollectionView model, object node)
        {
            int count = model.GetChildCount(node);
            if (count != 0)
            {
                return model.GetChildAt(node, count - 1);
            }
            return null;
        }

        /// <summary>
        /// Get the first child, null if no child
        /// </summary>
        public static object GetFirstChild(this CollectionView model, object node)
        {
            if (model.GetChildCount(node) != 0)
            {
                return model.GetChildAt(node, 0);
            }
            else return null;
        }
    }
}
