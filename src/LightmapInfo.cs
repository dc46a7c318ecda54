/*
 * On Awake, including in edit mode, copies the stored lightmap index and scale/offset onto the
 * assigned renderer, if one is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightmapInfo : MonoBehaviour
{
	public Renderer lightmapRenderer;
	public int lightmapIndex;
	public Vector4 lightmapScaleOffset;


	void Awake()
	{
		if(lightmapRenderer != null)
		{
			lightmapRenderer.lightmapIndex = lightmapIndex;	
			lightmapRenderer.lightmapScaleOffset = lightmapScaleOffset;	
		}
	}
}
