/*
 * Keeps a directed graph of clsSimpleNode objects, keyed by ID, and runs passes over the whole
 * graph. NewNode builds the node set, and callers link nodes through each node's Upstream and
 * DownStream collections. CheckForCircRefs_bln clears every Visited flag before each node's search
 * and reports each node that can reach itself. PopulatePathsToEnds works backward from nodes with
 * no DownStream links. Under each node's "downstreamPaths" property it stores every node path that
 * leads to such an end node. It uses the DownstreamSet flags and needs a graph without loops.
 */
using MigrationSupport;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace telroRia
{
    public class clsSimpleGraph : IDisposable
    {
        /// <summary>
        /// Every node in the graph, keyed by ID; the passes below iterate it in insertion order.
        /// </summary>
        public Collection Nodes = new Collection();

        /// <summary>
        /// The node comes back only through TheNode, and the bool is false in every case. Adding
        /// under the ID key keeps one node per ID, and GetEndNodes and GetStartNodes rely on this
        /// when they key their output by ID.
        /// </summary>
        public bool NewNode(string ID, ref clsSimpleNode TheNode)
        {
            // 12/21/18- Create new node with this ID, or return existing if they exist already

            if (QUAVEZACollections.ItemExist_bln(Nodes, ID))
            {
                TheNode = (clsSimpleNode)Nodes[ID];
            }
            else
            {
                TheNode = new clsSimpleNode();
                TheNode.ID = ID;

                Nodes.Add(TheNode, ID);
            }
            return false;
        }

        /// <summary>
        /// Returns true when any node can reach itself through DownStream links. When WarningsCol
        /// is given, each such node adds a warning with the text WarningStart + label + WarningEnd,
        /// its Shape, and the label under "from". The label is the ID when NodeProp matches "ID"
        /// without regard to case. Otherwise it is the named property if the node has it, and the
        /// ID if not.
        /// </summary>
        public bool CheckForCircRefs_bln(Collection WarningsCol = null, string WarningStart = "", string WarningEnd = "", string NodeProp = "ID")
        {
            // 12/29/18-This function checks to see if any loops exist in our Visio graph, by searching downstream from each node.

            bool FoundACircRef = false;
            var CircRefsCol = new Collection();
            clsSimpleNode Node = null;
            Node = null;
            foreach (clsSimpleNode tempLoopVar_Node in Nodes)
            {
                Node = tempLoopVar_Node;
                // Flags must be cleared before each search, because NodeExistsDownstream_bln skips
                // nodes already marked, and marks left by the previous start node would hide
                // paths.
                ResetVisitedFlags();
                if (Node.NodeExistsDownstream_bln(Node))
                {
                    string NodePropValue = "";
                    if (SystemExtensions.LikeInsensitive(NodeProp, "ID"))
                        NodePropValue = Node.ID;
                    else if (QUAVEZACollections.ItemExist_bln(Node.Properties, NodeProp))
                        NodePropValue = SystemExtensions.ToStr(Node.Properties[NodeProp]);
                    else
                        NodePropValue = Node.ID;
                    if (!Equals(WarningsCol, null))
                        WarningsCol.Add(QUAVEZAError.NewWarningObj_wrn(WarningStart + NodePropValue + WarningEnd, 0, "", "", Node.Shape, "", null).PropertiesAdd_wrn(NodePropValue, "from"));
                    CircRefsCol.Add(Node);
                }
            }
            FoundACircRef = CircRefsCol.Count > 0;
            CircRefsCol = null;
            Node = null;
            return FoundACircRef;
        }

        public bool ResetVisitedFlags()
        {
            clsSimpleNode Node = null;
            Node = null;
            foreach (clsSimpleNode tempLoopVar_Node in Nodes)
            {
                Node = tempLoopVar_Node;
                Node.Visited = false;
            }
            Node = null;
            return false;
        }

        #region Populate paths to ends

        /// <summary>
        /// Each path is a Collection of nodes that starts at an immediate downstream node and ends
        /// at an end node. Each pass completes any node whose downstream nodes are all
        /// DownstreamSet. For A→B→C inserted in that order, pass one completes C, pass two
        /// completes B and pass three completes A, which ends the loop. A node on a loop never has
        /// all its downstream nodes done, so the passes would not end.
        /// </summary>
        public bool PopulatePathsToEnds()
        {
            // 5/19/19 - This procedure finds paths to downstream nodes

            var EndNodes = new Collection();
            GetEndNodes(EndNodes);
            clsSimpleNode Node = null;

            foreach (clsSimpleNode tempLoopVar_Node in EndNodes)
            {
                Node = tempLoopVar_Node;
                eVSMNVUHideShow.AddKeyedProperty(Node.Properties, new Collection(), "downstreamPaths", true);
            }

            var StillWorking = false;
            clsSimpleNode DownStreamNode = null;
            StillWorking = true;
            while (StillWorking)
            {
                // Set back to true only when some node was skipped for an unfinished downstream
                // node, so a pass that skips nothing ends the loop.
                StillWorking = false;
                foreach (clsSimpleNode tempLoopVar_Node1 in Nodes)
                {
                    Node = tempLoopVar_Node1;
                    // Lets the Windows Forms message loop run during what may be many passes.
                    Application.DoEvents();
                    if (!Node.DownstreamSet)
                    {
                        bool AllDownstreamNodesDone = false;
                        AllDownstreamNodesDone = true;
                        foreach (clsSimpleNode tempLoopVar_DownStreamNode in Node.DownStream)
                        {
                            DownStreamNode = tempLoopVar_DownStreamNode;
                            if (!DownStreamNode.DownstreamSet)
                            {
                                StillWorking = true;
                                AllDownstreamNodesDone = false;
                                break;
                            }
                        }

                        // An end node has no downstream nodes, so it completes the first time a
                        // pass reaches it.
                        if (AllDownstreamNodesDone)
                        {
                            PopulatePathsToEndsForNode(Node);
                            // Set only after its paths are stored, because upstream nodes read
                            // "downstreamPaths" as soon as this flag is true.
                            Node.DownstreamSet = true;
                        }
                    }
                }
            }

            DownStreamNode = null;
            Node = null;
            EndNodes = null;
            return false;
        }

        /// <summary>
        /// Adds each node with no DownStream links, keyed by ID, so EndNodes must not already hold
        /// those IDs; always returns false.
        /// </summary>
        public bool GetEndNodes(Collection EndNodes)
        {
            var Node = default(clsSimpleNode);
            Node = null;
            foreach (clsSimpleNode tempLoopVar_Node in Nodes)
            {
                Node = tempLoopVar_Node;
                if (Node.DownStream.Count == 0)
                {
                    EndNodes.Add(Node, Node.ID);
                }
            }

            Node = null;
            return false;
        }

        /// <summary>
        /// Rebuilds Node's "downstreamPaths" from its downstream nodes' lists, which are already
        /// built. Each path of a downstream node D becomes D followed by that path, and a D with no
        /// paths gives the one-node path [D]. With A→B→C, B gets [[C]] and A gets [[B, C]].
        /// </summary>
        private bool PopulatePathsToEndsForNode(clsSimpleNode Node)
        {
            // Drops the list from the end-node setup or an earlier call so that no path is added
            // twice.
            if (QUAVEZACollections.ItemExist_bln(Node.Properties, "downstreamPaths"))
                Node.Properties.Remove("downstreamPaths");
            eVSMNVUHideShow.AddKeyedProperty(Node.Properties, new Collection(), "downstreamPaths", true);
            clsSimpleNode DownStreamNode = null;
            Collection NewPath = null;
            Collection NewPathToNode = null;
            foreach (clsSimpleNode tempLoopVar_DownStreamNode in Node.DownStream)
            {
                DownStreamNode = tempLoopVar_DownStreamNode;
                Application.DoEvents();
                if (((Collection)DownStreamNode.Properties["downstreamPaths"]).Count > 0)
                {
                    foreach (Collection tempLoopVar_NewPath in (Collection)DownStreamNode.Properties["downstreamPaths"])
                    {
                        NewPath = tempLoopVar_NewPath;
                        NewPathToNode = new Collection();
                        bool AllowedPath = false;
                        AllowedPath = true;

                        // Filtering applies only when Node has "sets-allowed".
                        // NewPath[NewPath.Count] is the path's last node, since Collection is
                        // 1-based. If its "quick-master-name" matches ProductSetCenterMastName(),
                        // its "set-id" is joined to the downstream ID as a key: downstream B with
                        // set-id 3 gives "B_3". If that key exists, its value decides, and if not
                        // the path is kept.
                        if (QUAVEZACollections.ItemExist_bln(Node.Properties, "sets-allowed"))
                        {
                            //."quick-master-name" is the same name the user used to name each master in his model
                            if (QUAVEZACollections.ItemExist_bln((Collection)((dynamic)NewPath[NewPath.Count]).Properties, "quick-master-name"))
                            {
                                if (SystemExtensions.LikeInsensitive(SystemExtensions.ToStr(((Collection)((dynamic)NewPath[NewPath.Count]).Properties)["quick-master-name"]), Declares_64bit.ProductSetCenterMastName()))
                                {
                                    string NewPathSetID = "";
                                    NewPathSetID = SystemExtensions.ToStr(((Collection)((dynamic)NewPath[NewPath.Count]).Properties)["set-id"]);
                                    if (QUAVEZACollections.ItemExist_bln(((Collection)Node.Properties["sets-allowed"]), DownStreamNode.ID + "_" + NewPathSetID))
                                    {
                                        AllowedPath = QUAVEZAText.CBoolU(SystemExtensions.ToStr(((Collection)Node.Properties["sets-allowed"])[DownStreamNode.ID + "_" + NewPathSetID]));
                                    }
                                }
                            }
                        }

                        if (AllowedPath)
                        {
                            NewPathToNode.Add(DownStreamNode);
                            QUAVEZACollections.PutCollectionItemsInAnotherCollection(NewPath, NewPathToNode);
                            ((Collection)Node.Properties["downstreamPaths"]).Add(NewPathToNode);
                        }
                    }
                }
                else
                {
                    // D is an end node, so the path holds only D.
                    NewPathToNode = new Collection();
                    NewPathToNode.Add(DownStreamNode);
                    ((Collection)Node.Properties["downstreamPaths"]).Add(NewPathToNode);
                }
            }
            NewPathToNode = null;
            NewPath = null;
            DownStreamNode = null;
            return false;
        }

        #endregion



        /// <summary>
        /// Adds each node with no Upstream links, keyed by ID, under the same key rule as
        /// GetEndNodes; always returns false.
        /// </summary>
        public bool GetStartNodes(Collection StartNodes)
        {
            var Node = default(clsSimpleNode);
            Node = null;
            foreach (clsSimpleNode tempLoopVar_Node in Nodes)
            {
                Node = tempLoopVar_Node;
                if (Node.Upstream.Count == 0)
                {
                    StartNodes.Add(Node, Node.ID);
                }
            }

            Node = null;
            return false;
        }
        public Collection Properties = new Collection();

        #region Standard dispose stuff

        private bool _disposed = false; // To detect redundant calls

        public clsSimpleGraph()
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

        /// <summary>
        /// Class_Terminate does nothing here, so disposing only sets _disposed, and later calls
        /// return at once.
        /// </summary>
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
