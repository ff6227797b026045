/*
 * Turns collision reports into a single game over: it subscribes to the CollisionDetector on the
 * same object and, on the first hit from a traffic vehicle or a road cone, crashes the player,
 * plays the crash sound and ends the game.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionDetector))]
public class CrashController : MonoBehaviour
{
    private GameController gameController;
    private PlayerVehicleController playerController;
    private ParticleSystem explosion;
    public AudioController audioController;
    private bool isColisionDetected;

    private void Awake()
    {
        this.gameController = FindObjectOfType<GameController>();
        this.playerController = GetComponent<PlayerVehicleController>();
        this.audioController = FindObjectOfType<AudioController>();
    }

    private void Start()
    {
        isColisionDetected = false;

        var collisionDetector = GetComponent<CollisionDetector>();
        collisionDetector.onCollisionEnterEvent += OnCollisionDetected;
    }


    private void OnCollisionDetected(Collider collider)
    {
        // Latches after the first crash, because the detector keeps reporting hits every frame
        // from up to four rays.
        if (isColisionDetected) return;

        if (collider.tag == TrafficVehicleController.TAG || collider.tag == "road_cone")
        {
            this.playerController.OnCrashed();
            this.audioController.crash.PlayOneShot(this.audioController.crash.clip);

            this.gameController.OnGameOver();
            isColisionDetected = true;
        }
    }
}
