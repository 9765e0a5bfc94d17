/*
 * Acts as the root of an entity tree, drawing its descendants and indexing them by name. Serialize
 * flattens the tree depth-first into m_Nodes and a name-to-nodes table read by FastFind and the
 * SVGGroup Find methods, so it must be re-run after the tree changes. Render walks the tree,
 * skipping hidden nodes and, when screen clipping is enabled, groups whose bounds lie outside a
 * shared static rectangle. It draws a shadow pass of a group's subtree before the group itself. A
 * clip stack holds pushed clip entities and falls back to the previous one when popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Jet.SVG
{
    public class SVGHierarchy : SVGGroup
    {
        public List<SVGEntity> m_Nodes;


        /// <summary>
        /// Keyed by node name, with a list per key because names can repeat; filled only by
        /// SerializeTraverse.
        /// </summary>
        Dictionary<string, List<SVGEntity>> m_FastFindTable = new Dictionary<string,List<SVGEntity>>();

        protected List<SVGEntity> m_ClipStack = new List<SVGEntity>();


        public SVGHierarchy()
        {
            m_Nodes = new List<SVGEntity>();
        }


        /// <summary>
        /// Shared by every hierarchy and set only through SetScreenClipping; clipping starts
        /// disabled.
        /// </summary>
        static Vector3 s_ScreenClippingTL = new Vector3(0, 0);
        static Vector3 s_ScreenClippingBR = new Vector3(1920, 720);
        static bool s_EnableClipping = false;
        public int GetNumHierarchyNodes()
        {
            return m_Nodes.Count;
        }


        /// <summary>
        /// Indexes the depth-first order from the last Serialize; an out-of-range i throws, as List
        /// indexing does.
        /// </summary>
        public SVGEntity GetHierarchyNode(int i)
        {
            return m_Nodes[i];
        }


        public static void SetScreenClipping( bool enable, Vector3 tl, Vector3 br )
        {
            s_EnableClipping = enable;
            s_ScreenClippingBR = br;
            s_ScreenClippingTL = tl;
        }

        public override void Destroy()
        {
            base.Destroy();
        }


        /// <summary>
        /// Draws this node's own content, then the subtree from its first child, then touches
        /// m_ClipSyncState, the state that BoundsDirty syncs callers against.
        /// </summary>
        public override void Render()
        {
            base.Render();


            RenderTraverse(FirstChild());


            m_ClipSyncState.Touch();
        }


        /// <summary>
        /// Both indexes are cleared first so nodes removed since the last call drop out; traversal
        /// starts at the first child, so the hierarchy itself is not indexed.
        /// </summary>
        public void Serialize()
        {
            m_FastFindTable.Clear();
            m_Nodes.Clear();
            SerializeTraverse(FirstChild());
            
        }


        /// <summary>
        /// Returns the first node in depth-first order registered under name whose runtime type is
        /// exactly myType; the entity argument is not read, and a null or unknown name gives null.
        /// </summary>
        public SVGEntity FastFind(SVGEntity entity, string name, Type myType )
        {
            if( name!=null && m_FastFindTable.ContainsKey(name) )
            {
                List<SVGEntity> candidates = m_FastFindTable[name];
                int n = candidates.Count;
                for( int i=0; i<n; i++ )
                {
                    if( candidates[i].GetType().Equals(myType) )
                    {
                        return candidates[i];
                    }
                }
            }

            return null;
        }


        public bool BoundsDirty( GeSyncState sync )
        {
            return !sync.Sync(ref m_ClipSyncState);
        }


        /// <summary>
        /// Walks one sibling chain and recurses only into children of rendered nodes, so a hidden
        /// or culled node hides its whole subtree.
        /// </summary>
        protected void RenderTraverse( SVGEntity node )
        {
            int numClips = m_ClipStack.Count;

            while (node != null)
            {
                SVGMetrics.NodesTraversed++;
                bool doRender = false;
                if (node.VisibleForRender())
                {
                    doRender = true;


                    if (node.GetSVGEntityType() == SVGEntityType.SVGEntityType_Group)
                    {
                        SVGGroup group = (SVGGroup)node;

                        if (s_EnableClipping)
                        {
                            Vector2 tl;
                            Vector2 br;
                            group.GetBounds(out tl, out br);


                            // A group is culled only when its bounds lie wholly beyond one edge.
                            // With a rectangle from (0,0) to (1920,720), a group with tl.y=800 is
                            // culled, but one spanning y 700 to 760 is drawn.
                            if (tl.y > s_ScreenClippingBR.y )
                            {
                                doRender = false;
                                SVGMetrics.NodesClipped++;
                            }
                            else if (br.y < s_ScreenClippingTL.y)
                            {
                                doRender = false;
                                SVGMetrics.NodesClipped++;
                            }
                            else if (br.x < s_ScreenClippingTL.x)
                            {
                                doRender = false;
                                SVGMetrics.NodesClipped++;
                            }
                            else if (tl.x > s_ScreenClippingBR.x)
                            {
                                doRender = false;
                                SVGMetrics.NodesClipped++;
                            }
                        }


                        // The shadow pass runs before the group's normal render, so the group is
                        // drawn over its shadow.
                        if (doRender && group.HasShadow() == 1)
                        {
                            ShadowTraverse(group.FirstChild());
                        }
                    }
                }

                if (doRender)
                {
                    SVGMetrics.NodesRendered++;
                    node.Render();
                    SVGEntity child = node.FirstChild();
                    if (child != null)
                    {
                        RenderTraverse(child);
                    }
                }

                node = node.NextSibling();
            }


            // When the stack size changed while this level was walked, one region is popped on
            // leaving it.
            if (m_ClipStack.Count != numClips)
            {
                PopClipRegion();
            }
        }


        /// <summary>
        /// Renders every visible non-text node and recurses into children regardless of visibility.
        /// If the chain's first node is a group with its own shadow, nothing in the chain is drawn
        /// here.
        /// </summary>
        protected void ShadowTraverse( SVGEntity node )
        {
            if (node != null && node.GetSVGEntityType() == SVGEntityType.SVGEntityType_Group)
            {
                SVGGroup group = (SVGGroup)node;
                if (group.HasShadow() == 1)
                {
                    return;
                }
            }


            while (node!=null)
            {
                SVGMetrics.NodesTraversed++;

                if (node.VisibleForRender() && node.GetSVGEntityType()!=SVGEntityType.SVGEntityType_Text )
                {
                    SVGMetrics.NodesRendered++;
                    node.Render();
                }
                SVGEntity child = node.FirstChild();
                if (child != null)
                {
                    ShadowTraverse( child );
                }

                node = node.NextSibling();
            }
        }




        /// <summary>
        /// Starts from the root rather than this node, so every node reachable from the root
        /// through children and siblings is refreshed.
        /// </summary>
        public void RefreshAssets()
        {
            RefreshAssetsTraverse(GetRoot());


        }
        void RefreshAssetsTraverse(SVGEntity node)
        {
            while (node != null)
            {
                node.RefreshAssets();
            


                SVGEntity child = node.FirstChild();
                if (child != null)
                {
                    RefreshAssetsTraverse(child);
                }


                node = node.NextSibling();
            }      
        }


        /// <summary>
        /// Records nodes in pre-order: a node comes before its children, and its children before
        /// its next sibling. Nodes with a null name go into m_Nodes but not into the name table.
        /// </summary>
        protected void SerializeTraverse( SVGEntity node )
        {
            while (node != null)
            {
                // Add this node to our linear list
                m_Nodes.Add(node);


                // Add it to our fast search list
                string name = node.GetName();                
                if (name != null)
                {
                    if( m_FastFindTable.ContainsKey(name) )
                    {
                        m_FastFindTable[name].Add(node);
                    }
                    else
                    {
                        List<SVGEntity> n = new List<SVGEntity>();
                        n.Add(node);
                        m_FastFindTable.Add(name, n);
                    }
                }

                

                SVGEntity child = node.FirstChild();
                if (child != null)
                {
                    SerializeTraverse(child);
                }

                node = node.NextSibling();
            }
        }
        

        /// <summary>
        /// The new clip is applied at once and stays active until a pop.
        /// </summary>
        public void PushClipRegion(SVGEntity clip)
        {
            m_ClipStack.Add(clip);
            clip.ApplyClip();
        }


        /// <summary>
        /// An empty stack makes this a no-op. Otherwise it re-applies the clip below the removed
        /// one, or resets the sprite renderer to a fixed clip once the stack is empty.
        /// </summary>
        public void PopClipRegion()
        {
            if (m_ClipStack.Count > 0)
            {


                m_ClipStack.RemoveAt(m_ClipStack.Count - 1);

                if (m_ClipStack.Count > 0)
                {
                    SVGEntity lastClip = m_ClipStack.Last();
                    lastClip.ApplyClip();
                }
                else
                {
                    MenuRoot.Instance().GetSpriteRenderer().ApplyClip(new Vector4(-2, -2, 2, 2));
                }

            }
        }

    }
}
