/// <summary>
/// Told of each close call the player's vehicle makes.
/// </summary>
public interface OvertakeListener
{
    void OnOvertakeDone(float speed);
}
