/*
 * Each frame copies the public Progress and Alpha values into the _Progress and _Alpha properties
 * of this object's renderer material, skipping any property the shader lacks.
 */
using UnityEngine;
using Vietnam.Effects;

public class MaterialAnimator : MonoBehaviour
{
    public float Progress;
    public float Alpha;
    
    private Renderer rend;
    
    private void Awake()
    {
        rend = GetComponent<Renderer>();
    }
    
    private void Update()
    {
        // sharedMaterial is shared by every renderer that uses it, so these writes show on all of
        // them.
        if (rend.sharedMaterial.HasProperty("_Progress"))
        {
            rend.sharedMaterial.SetFloat("_Progress", Progress);
        }
        
        if (rend.sharedMaterial.HasProperty("_Alpha"))
        {
            rend.sharedMaterial.SetFloat("_Alpha", Alpha);
        }
    }
}
