using UnityEngine;

/// <summary>
/// Each frame, applies the camera size and position chosen by GameManager.CurView; 0 is the
/// wide view and 1 and 2 are closer views.
/// </summary>
public class ControlCamera : MonoBehaviour
{
    private Camera _CurCamera;
    private void Awake()
    {
        _CurCamera = GetComponent<Camera>();
    }
    private void Update()
    {
        switch (GameManager.Instance.CurView)
        {
            // Values other than 0, 1 or 2 leave the camera where it was.
            case 0:
                _CurCamera.orthographicSize = 12.9f;
                transform.position = new Vector3(0, 0, -10);              
                break;
            case 1:
                _CurCamera.orthographicSize = 9;
                transform.position = new Vector3(-3.6f, 1.2f, -10);
                break;
            case 2:
                _CurCamera.orthographicSize = 9;
                transform.position = new Vector3(-3.6f, -5.1f, -10);

                break;
        }
    }
}
