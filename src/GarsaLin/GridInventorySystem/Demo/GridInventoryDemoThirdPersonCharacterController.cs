/*
 * Drives a third-person character from keyboard and mouse and builds a trailing camera rig at
 * startup. Awake finds or adds the animator, the CharacterController and a camera, then builds a
 * root, pivot and snap transform chain. Each Update turns and tilts that chain from the mouse,
 * moves the character along the snap transform's axes when there is input, applies jumping and
 * gravity, and passes the grounded and moving flags to the animator. LateUpdate then eases the
 * real camera toward the point that the collision raycast chose, so the camera trails the rig
 * instead of being attached to it. UpdateCamera runs before UpdateMovement so that movement reads
 * this frame's camera facing.
 */
using UnityEngine;

namespace GarsaLin.GridInventorySystem.Demo {
    public class GridInventoryDemoThirdPersonCharacterController : MonoBehaviour {
        [Header("Control Settings")]
        [SerializeField] float _moveSpeed = 4f;
        [SerializeField] float _rotateSpeed = 20f;
        [SerializeField] float _jumpHeight = 3f;
        KeyCode jumpKey = KeyCode.Space;

        [Header("Camera Setting")]
        [SerializeField] Camera _camera;
        [SerializeField] float _cameraOffset = 0.5f;
        [SerializeField] float _cameraDistance = 5f;
        [SerializeField] float _cameraHeight = 1.5f;
        [SerializeField] float _cameraMinAngle = -45f;
        [SerializeField] float _cameraMaxAngle = 45f;
        [SerializeField] float _cameraSensitivityX = 100f;
        [SerializeField] float _cameraSensitivityY = 100f;
        [SerializeField] float _cameraFollowSpeed = 10f;
        [SerializeField] float _cameraRotateSpeed = 5f;
        /// <summary>
        /// Set by CameraCollision during Update and read in LateUpdate; it stays at the origin
        /// until the first Update.
        /// </summary>
        Vector3 _cameraSnapTarget = Vector3.zero;
        Transform _cameraRoot;
        Transform _cameraPivot;
        Transform _cameraSnap;
        /// <summary>
        /// Pitch in degrees, built up from vertical mouse input and held between _cameraMinAngle
        /// and _cameraMaxAngle.
        /// </summary>
        float _cameraAngle;

        CharacterController _controller;
        /// <summary>
        /// Carries jump and fall speed from frame to frame; horizontal input is applied through a
        /// separate Move call.
        /// </summary>
        Vector3 _velocity = Vector3.zero;
        bool _grounded = true;
        bool _moving;

        Animator _animator;

        void Awake() {
            InitializeAnimator();
            InitializeMovement();
            InitializeCamera();
        }

        void Update() {
            UpdateCamera();
            UpdateMovement();
            UpdateAnimator();
        }
        void LateUpdate() {
            LateUpdateCamera();
        }
        void InitializeCamera() {
            Cursor.lockState = CursorLockMode.Locked;
            if (_camera == null) {
                _camera = Camera.main;
            }
            // With no camera in the scene either, the rig brings its own.
            if (_camera == null) {
                _camera = new GameObject("Camera").AddComponent<Camera>();
            }
            // The root follows the character and turns left and right, the pivot tilts at the
            // offset and height, and the snap sits _cameraDistance behind the pivot; the rig is
            // not parented to the character, so its turning is independent of the character's
            // facing.
            _cameraRoot = new GameObject("CameraRoot").transform;
            _cameraPivot = new GameObject("CameraPivot").transform;
            _cameraSnap = new GameObject("CameraSnap").transform;
            _cameraSnap.parent = _cameraPivot;
            _cameraPivot.parent = _cameraRoot;
            _cameraRoot.position = transform.position;
            _cameraSnap.localPosition = new Vector3(0f, 0f, -_cameraDistance);
            _cameraPivot.localPosition = new Vector3(_cameraOffset, _cameraHeight, 0f);
            _cameraSnap.localEulerAngles = Vector3.zero;
            _camera.nearClipPlane = 0.01f;
        }
        void UpdateCamera() {
            _cameraRoot.position = transform.position;
            float _rotationX = Input.GetAxis("Mouse X");
            float _rotationY = Input.GetAxis("Mouse Y");
            _cameraAngle -= _rotationY * _cameraSensitivityY * Time.deltaTime;
            _cameraAngle = Mathf.Clamp(_cameraAngle, _cameraMinAngle, _cameraMaxAngle);
            _cameraPivot.localRotation = Quaternion.Euler(_cameraAngle, 0f, 0f);
            _cameraRoot.Rotate(Vector3.up, _rotationX * _cameraSensitivityX * Time.deltaTime, Space.World);
            CameraCollision();
            _cameraPivot.localPosition = new Vector3(_cameraOffset, _cameraHeight, 0f);
        }
        void LateUpdateCamera() {
            // A Lerp factor of 10 at 60 fps is about 0.17, so each frame closes a sixth of the
            // gap; at very low frame rates the factor passes 1 and the camera jumps straight to
            // the target.
            _camera.transform.position = Vector3.Lerp(_camera.transform.position, _cameraSnapTarget, _cameraFollowSpeed * Time.deltaTime);
            _camera.transform.rotation = Quaternion.Lerp(_camera.transform.rotation, _cameraSnap.rotation, _cameraRotateSpeed * Time.deltaTime);
        }
        void CameraCollision() {
            // The ray runs backward from the pivot toward the snap point; a hit on the character's
            // own hierarchy is ignored, and the camera then uses the full distance.
            if (Physics.Raycast(_cameraPivot.position, -_cameraPivot.forward, out RaycastHit _hit, _cameraDistance)) {
                if (_hit.transform.root != transform.root) {
                    _cameraSnapTarget = _hit.point;
                    return;
                }
            }
            _cameraSnapTarget = _cameraSnap.position;
        }
        void InitializeMovement() {
            _controller = GetComponent<CharacterController>();
            if (_controller == null) {
                _controller = gameObject.AddComponent<CharacterController>();
            }
        }
        void UpdateMovement() {
            _grounded = _controller.isGrounded;
            float _horizontal = Input.GetAxis("Horizontal");
            float _vertical = Input.GetAxis("Vertical");
            Vector3 _direction = new Vector3(_horizontal, 0, _vertical).normalized;
            // The input is normalized, so its length is either 0 or 1, and any nonzero input
            // counts as moving.
            _moving = _direction.magnitude >= 0.1f;
            if (_moving) {
                Vector3 _moveDirection = _cameraSnap.forward.normalized * _direction.z + _cameraSnap.right.normalized * _direction.x;
                // Dropping the height component stops a tilted camera from steering the character
                // into or off the ground; normalizing again keeps the full speed at any pitch.
                _moveDirection.y = 0;
                _moveDirection.Normalize();
                _controller.Move(_moveDirection * _moveSpeed * Time.deltaTime);
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(_moveDirection), _rotateSpeed * Time.deltaTime);
            }

            if (Input.GetKeyDown(jumpKey) && _grounded) {
                // v = sqrt(2gh): with a height of 3 and gravity of -9.81, v is about 7.67, which
                // rises exactly 3 units before gravity stops it.
                _velocity.y = Mathf.Sqrt(_jumpHeight * -2f * Physics.gravity.y);
            }

            if (_grounded && _velocity.y < 0) {
                // A small downward speed, rather than zero, keeps the controller pressed to the
                // ground so that isGrounded stays true, and it stops the fall speed from growing
                // while the character stands.
                _velocity.y = -2f;
            }

            _velocity += Physics.gravity * Time.deltaTime;

            _controller.Move(_velocity * Time.deltaTime);
        }

        void InitializeAnimator() {
            _animator = GetComponentInChildren<Animator>();
            // With root motion off, animations cannot move the transform, so the
            // CharacterController alone sets the position.
            if(_animator) {
                _animator.applyRootMotion = false;
            }
        }
        void UpdateAnimator() {
            // A model without an Animator still moves; the "Grounded" and "Moving" parameters must
            // exist in its controller.
            if(!_animator) {
                return;
            }
            _animator.SetBool("Grounded", _grounded);
            _animator.SetBool("Moving", _moving);
        }
    }
}
