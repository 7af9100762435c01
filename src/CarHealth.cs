/*
 * Tracks this car's health, starting at 1, and calls GameManager.Death when a damage step leaves
 * it at or below 0. Wall and AI impacts cost health that falls off with the cube of how far the
 * impact's strength is below 65000. Scraping along a wall drains a fixed amount each physics step
 * until the wall contact ends.
 */
using UnityEngine;

public class CarHealth : MonoBehaviour 
{
	public float health = 1f;

    public ParticleSystem SparksLeft;
    public ParticleSystem SparksRight;
    public GameObject Nitro;

	private float killAmount = 65000f;
    private float wallDamage = 1f;
    private float AIDamage = 0.25f;
    private float grindDamage = 0.0025f; 

	bool grinding;

	void Start() {
        // Nitro must be assigned in the scene; it is hidden at start.
        Nitro.SetActive(false);
	}

	void Kill() 
	{
        GameManager.instance.Death();
    }

	void FixedUpdate() {
		if (grinding)
        {
			// At 0.0025 per FixedUpdate, full health lasts 400 physics steps of continuous
			// grinding.
			health -= getGrindDamage();
			if (health <= 0) {
				Kill();
			}
		}
	}

    float getGrindDamage()
    {
        var factor = 1;

        return factor * grindDamage;
    }

    /// <summary>
    /// With factor = 65000 / power, a wall hit at half the kill power gives factor 2 and costs 1/8
    /// health; a zero-power touch gives an infinite factor and no damage.
    /// </summary>
    float getWallDamage(float factor)
    {
        return 1f / (factor * factor * factor * wallDamage);
    }

    /// <summary>
    /// The 0.25 divisor makes AI hits four times as costly as wall hits of equal power: factor 2
    /// costs 0.5.
    /// </summary>
    float getAIDamage(float factor)
    {

        return 1f / (factor * factor * factor * AIDamage);
    }

    void OnCollisionEnter(Collision collision)
    {

        if (collision.contacts.Length == 0)
            return;

        if (collision.gameObject.tag == "AI")
        {
            //right hit
            if (Mathf.Abs(collision.transform.InverseTransformDirection(collision.gameObject.rigidbody.velocity).x) > Mathf.Abs(transform.InverseTransformDirection(rigidbody.velocity).x))
            {
                // Damage applies only when the AI car moves more sideways, the same test CarDamage
                // uses to decide who was struck. Strength is the closing speed along the contact
                // normal times this car's mass.
                var sectionPower = Mathf.Abs(Vector3.Dot(collision.contacts[0].normal, collision.relativeVelocity) * rigidbody.mass);
                var factor = killAmount / sectionPower;
                health -= getAIDamage(factor);

                if (health <= 0)
                    Kill();
            }
        }

        if (collision.gameObject.tag == "Wall")
        {
            var sectionPower = Mathf.Abs(Vector3.Dot(collision.contacts[0].normal, collision.relativeVelocity) * rigidbody.mass);

            // A wall impact at or above 65000 kills outright without changing health.
            if (sectionPower >= killAmount)
            {
                Kill();
            }
            else
            {
                var factor = killAmount / sectionPower;
                health -= getWallDamage(factor);
                if (health <= 0)
                {
                    Kill();

                }
            }

            if (SparksLeft != null && SparksRight != null)
            {
                var hit = new ContactPoint();
                //We initiate the variable to 0 to use it as a comparison
                float xhit = 0;
                foreach (ContactPoint contact in collision.contacts)
                {
                    if (xhit != 0)
                    {
                        if (transform.InverseTransformPoint(contact.point).x <= xhit)
                            continue;
                    }

                    //Se crea una variable de referencia que guarda el dato del contacto si la comparación es exitosa.

                    hit = contact;
                    xhit = transform.InverseTransformPoint(contact.point).x;
                }

                ParticleSystem SparksActive = transform.InverseTransformPoint(hit.point).x > 0 ? SparksRight : SparksLeft;
                SparksActive.transform.position = new Vector3(hit.point.x, SparksActive.transform.position.y, hit.point.z);

                SparksActive.enableEmission = true;

                // Grinding starts only when both spark systems are assigned, and only leaving a
                // Wall contact clears it.
                grinding = true;
            }
        }
    }

	void OnCollisionExit(Collision collision) {
        if (collision.gameObject.tag == "Wall")
        {
            // Returning here cannot leave grinding on, since grinding is set only when both spark
            // systems exist.
            if (SparksLeft == null || SparksRight == null)
                return;

            SparksLeft.enableEmission = false;
            SparksRight.enableEmission = false;

            grinding = false;
        }
	}

}
