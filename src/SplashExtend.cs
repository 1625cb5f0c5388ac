/*
 * Changes a splash layout built from child objects. At Start it takes the Image under the third
 * child's first child, enables the third child's third child and gives that object an Image and a
 * MyImageLoader. Every frame afterwards, the first Image is made fully transparent.
 */
using UnityEngine;

public class SplashExtend : MonoBehaviour
{
    GameObject _gLogo;
    Color _transparent;
    UnityEngine.UI.Image _img;

    // Start is called before the first frame update
    void Start()
    {
        // Needs at least three children here, and at least one under the third, or GetChild
        // throws.
        _gLogo = this.gameObject.transform.GetChild(2).GetChild(0).gameObject;
        _transparent = new Color(0,0,0,0);
        _img = _gLogo.GetComponent<UnityEngine.UI.Image>();
        for(var i = 0; i<this.gameObject.transform.GetChild(2).childCount;i++){
            Debug.LogError("Carring: "+this.gameObject.transform.GetChild(2).GetChild(i).gameObject.name+" vs "+i);
        }

        this.gameObject.transform.GetChild(2).GetChild(2).gameObject.SetActive(true);
        // The Image is added before the loader, so the loader's Start finds it.
        this.gameObject.transform.GetChild(2).GetChild(2).gameObject.AddComponent<UnityEngine.UI.Image>();
        if(this.gameObject.transform.GetChild(2).GetChild(2).gameObject.GetComponent<MyImageLoader>() == null){
            this.gameObject.transform.GetChild(2).GetChild(2).gameObject.AddComponent<MyImageLoader>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame, so it overrides any color set elsewhere on this image.
        _img.color = _transparent;
    }
}
