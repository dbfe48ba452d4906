/*
 * Drives an animal that wanders inside a rectangle. Update keeps one Wander coroutine running.
 * Wander only sets the walking and rotating flags and the animator parameters. Update turns those
 * flags into rotation and force each frame, then clamps the position back into the area. Each
 * cycle waits, walks, may rest, then turns left or right, and ends by clearing isWandering so the
 * next frame starts a new cycle. Chickens drive a float walk parameter and skip the sit, stand and
 * turn triggers.
 */
using UnityEngine;
using System.Collections;

public class AnimalMovement : MonoBehaviour
{
    [SerializeField] private float movementSpeed = 2f;
    [SerializeField, Range(0f, 360f)] private float rotateSpeed = 90f;
    [SerializeField] private float minWaitTime = 1f;
    [SerializeField] private float maxWaitTime = 3f;
    [SerializeField] private float minRestTime = 3f;
    [SerializeField] private float maxRestTime = 6f;

    [SerializeField] private bool isChicken;

    [SerializeField] private string walkForwardAnimation = "walk_forward";
    [SerializeField] private string walkBackwardAnimation = "walk_backwards";
    [SerializeField] private string runForwardAnimation = "run_forward";
    [SerializeField] private string turn90LAnimation = "turn_90_L";
    [SerializeField] private string turn90RAnimation = "turn_90_R";
    [SerializeField] private string trotAnimation = "trot_forward";
    [SerializeField] private string sitToStandAnimation = "sit_to_stand";
    [SerializeField] private string standToSitAnimation = "stand_to_sit";

    /// <summary>
    /// Width along world X and length along world Z, centred on areaCenter; with the defaults (10,
    /// 10) and a zero center the animal stays within -5..5 on both axes.
    /// </summary>
    [SerializeField] private Vector2 areaSize = new Vector2(10f, 10f);
    [SerializeField] private Vector3 areaCenter;

    /// <summary>
    /// StartCoroutine runs Wander synchronously up to its first yield, so this flag is already true
    /// before Update returns and only one cycle runs at a time.
    /// </summary>
    private bool isWandering;
    private bool isRotatingLeft;
    private bool isRotatingRight;
    private bool isWalking;

    private Rigidbody rigidbody;
    private Animator animator;

    public bool IsWalking => isWalking;

    private void Start() 
    {
        rigidbody = GetComponent<Rigidbody>();
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        if (!isWandering) 
        {
            StartCoroutine(Wander());
        }

        if (isRotatingLeft) 
        {
            // Degrees per second times deltaTime; a turn lasts 0.5 to 1 s, so at the default 90
            // deg/s it spans 45 to 90 degrees.
            transform.Rotate(transform.up * Time.deltaTime * -rotateSpeed);
        }
        else if (isRotatingRight) 
        {
            transform.Rotate(transform.up * Time.deltaTime * rotateSpeed);
        }

        if (isWalking) 
        {
            // VelocityChange ignores mass and adds movementSpeed along the current facing on every
            // frame the flag is set.
            rigidbody.AddForce(transform.forward * movementSpeed, ForceMode.VelocityChange);
        }

        // Runs every frame in every state, so neither walking force nor collisions can carry the
        // animal past the area edges on X and Z.
        ClampPosition();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == $"Animal")
        {
            AnimalMovement animalMovement = collision.gameObject.GetComponent<AnimalMovement>();
            // The walk stops only when this animal is walking and the tagged one is not, so two
            // walking animals keep walking into each other.
            if (isWalking && !animalMovement.IsWalking)
            {
                isWalking = false;

                if (isChicken)
                {
                    animator.SetFloat(walkForwardAnimation, 1f);
                }
                else
                {
                    animator.SetBool(walkForwardAnimation, isWalking);
                }
            }
        }
    }

    private IEnumerator Wander()
    {
        isWandering = true;

        yield return new WaitForSeconds(Random.Range(minWaitTime, maxWaitTime)); // Before walk wait

        isWalking = true;

        if (isChicken)
        {
            animator.SetFloat(walkForwardAnimation, 1f);
        }
        else
        {
            animator.SetBool(walkForwardAnimation, isWalking);
        }

        yield return new WaitForSeconds(Random.Range(minWaitTime, maxWaitTime)); // Walking

        isWalking = false;

        if (isChicken)
        {
            animator.SetFloat(walkForwardAnimation, 0);
        }
        else
        {
            animator.SetBool(walkForwardAnimation, isWalking);
        }

        if (Random.Range(0f, 1f) > 0.8f) // 20% de chance de descansar
        {
            yield return new WaitForSeconds(Random.Range(minWaitTime, maxWaitTime)); // Antes do descanso

            if (!isChicken)
            {
                animator.SetTrigger(standToSitAnimation); // Animação de sentar (se existir)
            }

            yield return new WaitForSeconds(Random.Range(minRestTime, maxRestTime)); // Descansando

            if (!isChicken)
            {
                animator.SetTrigger(sitToStandAnimation); // Animação de levantar (se existir)
            }

            yield return new WaitForSeconds(Random.Range(minWaitTime, maxWaitTime)); // Depois de levantar
        }

        yield return new WaitForSeconds(Random.Range(minWaitTime, maxWaitTime)); // Before rotate wait

        // Integer Random.Range excludes the upper bound, so direction is 1 (left) or 2 (right)
        // with equal chance.
        int direction = Random.Range(1, 3);
        // Float Random.Range includes both bounds; Update multiplies this time by rotateSpeed, so
        // it sets the turn angle.
        float rotateTime = Random.Range(0.5f, 1f);

        if (direction == 1)
        {
            isRotatingLeft = true;
            if (!isChicken)
            {
                animator.SetTrigger(turn90LAnimation);
            }
            yield return new WaitForSeconds(rotateTime);
            isRotatingLeft = false;
        }
        else
        {
            isRotatingRight = true;
            if (!isChicken)
            {
                animator.SetTrigger(turn90RAnimation);
            }
            yield return new WaitForSeconds(rotateTime);
            isRotatingRight = false;
        }

        // A collision that cleared isWalking earlier does not shorten the cycle; only reaching
        // this line lets Update start the next one.
        isWandering = false;
    }

    // Clamping position within area
    private void ClampPosition()
    {
        // Y is left untouched; with center (2, 0, 3) and size (10, 4), X is held to -3..7 and Z to
        // 1..5.
        Vector3 position = transform.position;
        float halfWidth = areaSize.x / 2;
        float halfLength = areaSize.y / 2;

        position.x = Mathf.Clamp(position.x, areaCenter.x - halfWidth, areaCenter.x + halfWidth);
        position.z = Mathf.Clamp(position.z, areaCenter.z - halfLength, areaCenter.z + halfLength);
        
        transform.position = position;
    }
}
