/*
 * Represents one node of a directed graph, with neighbour lists in Upstream and DownStream, a
 * property bag, an attached shape object and flags set by graph-wide passes.
 * NodeExistsDownstream_bln reports whether a given node can be reached through DownStream links,
 * and uses the Visited flags so each node is expanded at most once per search.
 */
using Microsoft.VisualBasic;
using System;


namespace telroRia
{
    public class clsSimpleNode : IDisposable
    {
        public Collection Upstream = new Collection();
        public Collection DownStream = new Collection();
        public object Shape = null;
        public string ID = "";
        /// <summary>
        /// Set by clsSimpleGraph.PopulatePathsToEnds once this node's "downstreamPaths" are built.
        /// </summary>
        public bool DownstreamSet = false;
        public Collection Properties = new Collection();

        /// <summary>
        /// Checks the DownStream entry keyed by Node.ID first. Otherwise it searches depth-first
        /// through unvisited successors, marking each one before recursing and stopping at the
        /// first hit. Visited flags are never cleared here, so callers must reset them before each
        /// search.
        /// </summary>
        public bool NodeExistsDownstream_bln(clsSimpleNode Node)
        {
            // 12/29/18 - does this node succeed IN ANY WAY our node named "Node"?

            bool NodeExistsDownstream = false;
            clsSimpleNode Succeed = default(clsSimpleNode);
            if (QUAVEZACollections.ItemExist_bln(DownStream, Node.ID))
                NodeExistsDownstream = true;
            else
            {
                Succeed = null;

                foreach (clsSimpleNode tempLoopVar_Succeed in DownStream)
                {
                    Succeed = tempLoopVar_Succeed;
                    if (!Succeed.Visited)
                    {
                        Succeed.Visited = true;
                        if (Succeed.NodeExistsDownstream_bln(Node))
                        {
                            NodeExistsDownstream = true;
                            break;
                        }
                    }
                }
            }

            Succeed = null;
            return NodeExistsDownstream;
        }
        public bool Visited = false;

        #region Standard dispose stuff

        private bool _disposed = false; // To detect redundant calls

        public clsSimpleNode()
        {
            Class_Initialize();
        }

        private void Class_Initialize()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                Class_Terminate();
            }

            _disposed = true;
        }

        private void Class_Terminate()
        {
        }

        #endregion
    }
}
