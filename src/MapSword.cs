/*
 * Animates a sword marker. Init places it at pos1, tilted -30 degrees and mirrored to face pos2,
 * and plays its particles. LateUpdate slides it to pos2 over one second of unscaled time, then
 * levels it and fires the SwordSwing trigger. SwingHit replays the particles and SwingOver
 * destroys the marker.
 */
using UnityEngine;

public class MapSword : MonoBehaviour
{
    private Vector3 pos1, pos2;
    private float lerpValue;

    public void Init(Vector3 pos1, Vector3 pos2)
    {
        this.pos1 = pos1;
        transform.localPosition = pos1;
        GetComponent<ParticleSystem>().Play();
        this.pos2 = pos2;

        if (pos2.x > transform.position.x) transform.eulerAngles = new Vector3(0, 0, -30);
        else transform.eulerAngles = new Vector3(0, 180, -30);
    }

    public void SwingHit()
    {
        GetComponent<ParticleSystem>().Play();
    }

    public void SwingOver()
    {
        Destroy(gameObject);
    }

    private void LateUpdate()
    {
        if(lerpValue < 1)
        {
            lerpValue += Time.unscaledDeltaTime;
            transform.localPosition = Vector3.Lerp(pos1, pos2, lerpValue);
            if (lerpValue >= 1)
            {
                transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
                GetComponent<Animator>().SetTrigger("SwordSwing");
            }
        }
    }
}
