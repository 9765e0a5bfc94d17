using UnityEngine;

public class CampFireBillboard : BillboardObject
{
	public CampFireBillboard ()
	{
	}
	
	public override void Update()
	{
		// The base call copies the transform into the billboard before the new position and scale
		// are set below, so the billboard follows one frame late.
		base.Update();
		
		// move fire from bottom to top of logs depending on how big the fire is.
		float wellBeing = Mathf.Clamp(Jet.Singleton<StatsManager>.Instance().GetWellBeing(), 0.0f, 100.0f) / 100.0f;
		Vector3 minPos = new Vector3(0.000f, 0.264f, 0.0f);
		Vector3 maxPos = new Vector3(0.0f, 1.0f, 0.0f);

		Vector3 minScale = 
			new Vector3(0.124f, 0.124f, 0.124f);
		
		Vector3 maxScale =
			new Vector3(1.0f, 1.0f, 1.0f);
		
		transform.localPosition = Vector3.Lerp(minPos, maxPos, wellBeing);
		transform.localScale = Vector3.Lerp(minScale, maxScale, wellBeing);
	}
	
}
