using UnityEngine;

public class MainCameraControllerPers : MonoBehaviour
{
    private Animator am;
    // Start is called before the first frame update
    void Start()
    {
        am = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        // Q toggles the animator's TPP flag.
        if (Input.GetKeyDown("q"))
        {
            if (!am.GetBool("TPP"))
            {
                am.SetBool("TPP", true);
            }
            else
                am.SetBool("TPP", false);
        }
    }
}
