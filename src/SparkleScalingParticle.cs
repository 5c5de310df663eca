/*
 * Moves a sparkle to a random spot and replays its scale tween, rescheduling itself each time.
 */
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

public class SparkleScalingParticle : MonoBehaviour
{
    [SerializeField] private TweenScale scaleAnimation;

    void Start()
    {
        Move();
    }

    private void Move() {
        // Move object
        transform.localPosition = new Vector2(Random.Range(-176f, 176f), Random.Range(-115f, 97f));
        // Reset animation
        scaleAnimation.duration = Random.Range(.357f, .714f);
        scaleAnimation.ResetToBeginning();
        scaleAnimation.Play(true);

        // Waiting the tween's own duration starts the next jump as the animation ends.
        Invoke("Move", scaleAnimation.duration);
    }
}
