/*
 * Drives a 2D character from keyboard input: walking, crouching that halves the collider's height,
 * a ground jump plus one air jump, and a timed dash with a cooldown. Update reads input every
 * frame, sets facing and walking velocity, and starts dashes. FixedUpdate then applies dash
 * velocity in physics steps until the dash time runs out. While isDashing is set, Update leaves
 * horizontal velocity to Dash. Collider shapes are captured once in Start, and crouch or stand-up
 * rewrites the collider every frame.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 5f;
    [SerializeField] private float crouchSpeed = 2.5f;
    [SerializeField] private float jumpForce = 7f;
    [SerializeField] private float dashSpeed = 15f;
    [SerializeField] private float dashDuration = 0.2f;
    [SerializeField] private float dashCooldown = 2f;
    [SerializeField] private float checkRadius = 0.2f;

    [SerializeField] private bool canDash = true;
    [SerializeField] private Transform groundCheck;
    [SerializeField] private LayerMask whatIsGround;

    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private PolygonCollider2D polygonCollider;

    [SerializeField] private bool isGrounded;
    [SerializeField] private bool canDoubleJump;
    private bool facingRight = true;
    [SerializeField] private bool isDashing;
    [SerializeField] private float dashTime;
    [SerializeField] private float dashCooldownTimer;
    [SerializeField] private bool isCrouching;

    private Vector2[] originalColliderPath;
    private Vector2[] crouchColliderPath;
    [SerializeField] private Vector2 originalOffset;
    [SerializeField] private Vector2 crouchOffset;

    [SerializeField] private Transform weaponHolder;

    /// <summary>
    /// GetComponent replaces any rb or polygonCollider assigned in the inspector, and only path 0
    /// of the collider is copied.
    /// </summary>
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        polygonCollider = GetComponent<PolygonCollider2D>();

        originalColliderPath = polygonCollider.GetPath(0);

        crouchColliderPath = new Vector2[originalColliderPath.Length];
        for (int i = 0; i < originalColliderPath.Length; i++)
        {
            // Each vertex keeps x and halves y about the collider's local origin, e.g. (0.5, 1)
            // becomes (0.5, 0.5).
            crouchColliderPath[i] = new Vector2(originalColliderPath[i].x, originalColliderPath[i].y * 0.5f);
        }

        originalOffset = polygonCollider.offset;
        // The offset drops by a fixed 0.5 local units, whatever the collider's height.
        crouchOffset = new Vector2(originalOffset.x, originalOffset.y - 0.5f);
    }

    void Update()
    {
        // Ground state comes from a circle overlap at groundCheck, and touching ground restores
        // the air jump.
        isGrounded = Physics2D.OverlapCircle(groundCheck.position, checkRadius, whatIsGround);
        if (isGrounded)
        {
            canDoubleJump = true;
        }

        float moveInput = Input.GetAxis("Horizontal");

        // Crouch or StandUp runs every frame, so the collider path is set again each frame while
        // the key state holds.
        if (Input.GetKey(KeyCode.LeftControl))
        {
            isCrouching = true;
            Crouch();
        }
        else
        {
            isCrouching = false;
            StandUp();
        }

        // A ground jump leaves canDoubleJump true, which allows one more jump in the air. The air
        // jump clears it until the next grounded frame.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (isGrounded)
            {
                Jump();
            }
            else if (canDoubleJump)
            {
                Jump();
                canDoubleJump = false;
            }
        }

        // The cooldown starts with the dash, so with defaults the next dash is possible 2 s after
        // one begins, or 1.8 s after it ends.
        if (Input.GetKeyDown(KeyCode.LeftShift) && moveInput != 0 && canDash && !isDashing)
        {
            isDashing = true;
            dashTime = dashDuration;
            canDash = false;
            dashCooldownTimer = dashCooldown;
        }

        if (!canDash)
        {
            dashCooldownTimer -= Time.deltaTime;
            if (dashCooldownTimer <= 0)
            {
                canDash = true;
            }
        }

        // Facing changes only when the input's sign disagrees with it, and zero input keeps the
        // current facing. Dash direction follows this facing.
        if (moveInput > 0 && !facingRight)
        {
            Flip();
        }
        else if (moveInput < 0 && facingRight)
        {
            Flip();
        }

        if (!isDashing)
        {
            float speed = isCrouching ? crouchSpeed : moveSpeed;
            // Only x is replaced, so gravity and jumps keep control of vertical velocity.
            rb.velocity = new Vector2(moveInput * speed, rb.velocity.y);
        }
    }

    void FixedUpdate()
    {
        if (isDashing)
        {
            Dash();
        }
    }

    private void Jump()
    {
        rb.velocity = new Vector2(rb.velocity.x, jumpForce);
    }

    /// <summary>
    /// Runs in FixedUpdate, so with a 0.02 s fixed step and a 0.2 s duration the dash lasts 10
    /// physics steps.
    /// </summary>
    private void Dash()
    {
        float direction = facingRight ? 1 : -1;
        rb.velocity = new Vector2(direction * dashSpeed, rb.velocity.y);
        dashTime -= Time.fixedDeltaTime;

        if (dashTime <= 0)
        {
            isDashing = false;
        }
    }

    private void Crouch()
    {
        polygonCollider.SetPath(0, crouchColliderPath);
        polygonCollider.offset = crouchOffset;
    }

    private void StandUp()
    {
        polygonCollider.SetPath(0, originalColliderPath);
        polygonCollider.offset = originalOffset;
    }

    /// <summary>
    /// Mirrors the object and its children by negating local x scale.
    /// </summary>
    private void Flip()
    {
        facingRight = !facingRight;
        Vector3 localScale = transform.localScale;
        localScale.x *= -1;
        transform.localScale = localScale;
    }

    private void OnDrawGizmos()
    {
        if (groundCheck != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(groundCheck.position, checkRadius);
        }
    }
}
