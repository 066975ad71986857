using UnityEngine;

public class PersistentData : MonoBehaviour
{
    void Awake()
    {
        // Keeps this object alive across scene loads instead of unloading it with its scene.
        DontDestroyOnLoad(transform.gameObject);

    }


    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
