using UnityEngine;

// Hides the marker's renderer at runtime
public class AIVisitMarker : MonoBehaviour {
  /// <summary>
  /// Only the Renderer is disabled, so the object keeps its transform and colliders for AI use
  /// while staying invisible. A marker without a Renderer is left as is.
  /// </summary>
  public void  Start () {
    Renderer  renderer = GetComponent<Renderer>();
    if( renderer != null ) 
    {
       renderer.enabled=false;
    }
  }
}
