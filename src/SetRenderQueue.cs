using UnityEngine;

[RequireComponent( typeof( Renderer ) )]
public class SetRenderQueue : MonoBehaviour
{
    public RenderQueue.LAYER m_DesiredRenderQueueLayer;
    private bool m_FirstUpdate;

    public void Start()
    {
        RefreshQueue();
    }

    // Unity doesn't apply properly render queue on first frame, so hack around it
    public void Update()
    {
        // Refreshed once more on the first Update and then the component disables itself, so later
        // Updates cost nothing.
        if (m_FirstUpdate == false)
        {
            RefreshQueue();
            m_FirstUpdate = true;

            // only needs to be executed once, not during every Update
            enabled = false;
        }
    }

    public void RefreshQueue()
    {
        Renderer r = GetComponent< Renderer > ();
        int queue = RenderQueue.LayerLookup( m_DesiredRenderQueueLayer );

        if ( r.materials == null )
        {
            return;
        }

        // The shared material is set as well as each instanced material, so every renderer using
        // that shared material picks up the queue too.
        r.sharedMaterial.renderQueue = queue;
        for ( int i = 0 ; i < r.materials.Length ; ++i )
        {
            r.materials[i].renderQueue = queue;
        }
    }
}
