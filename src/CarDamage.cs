/*
 * Handles this car's side of collisions with objects tagged "AI", handling at most one per
 * one-second cooldown. When the other car moves sideways faster than this one, this car is pushed
 * away. Otherwise this car counts as the hitter: the AI car is shoved at one of its SmartAICar
 * force points and GameManager records a takedown. Spark particles are then placed at the
 * rightmost contact and stopped when the AI contact ends.
 */
using UnityEngine;

public class CarDamage : MonoBehaviour 
{
    public ParticleSystem SparksLeft;
    public ParticleSystem SparksRight;

    /// <summary>
    /// Seconds after a handled hit before another AI collision is handled; Update clears hit once
    /// startTime + cooldown has passed.
    /// </summary>
    float cooldown = 1f;
    float yVelocity;
    bool hit;
    float startTime;

	void Awake() 
	{
        if (SparksLeft != null)
            SparksLeft.enableEmission = false;
        if (SparksRight != null)
            SparksRight.enableEmission = false;
	}

    void Update() {
        ResetHits();
    }

    void ResetHits()
    {
        if ((startTime + cooldown) < Time.time)
            hit = false;
    }

	void OnCollisionEnter (Collision collision) {

        if (collision.gameObject.tag != "AI")
            return;

        if (hit)
            return;

        if (collision.contacts.Length == 0)
            return;

        startTime = Time.time;
        hit = true;

        // Compares sideways (local x) speeds: the car moving more sideways is treated as the one
        // ramming.
        if (Mathf.Abs(collision.transform.InverseTransformDirection(collision.gameObject.rigidbody.velocity).x) > Mathf.Abs(transform.InverseTransformDirection(rigidbody.velocity).x))
        {
            int force = 5000;
            var t = Vector3.Reflect(collision.transform.TransformDirection(collision.transform.InverseTransformDirection(collision.rigidbody.velocity)), collision.contacts[0].normal);
            // Sign of the contact's local z: 1 for the front half (including 0), -1 for the rear.
            // The double negation in the force reduces to t × 5000 × contactHalf, so a front hit
            // pushes along the reflected velocity and a rear hit against it.
            var contactHalf = Mathf.Sign(transform.InverseTransformPoint(collision.contacts[0].point).z);
            rigidbody.AddForceAtPosition(-(t * force * -contactHalf), collision.contacts[0].point);
        }
        else {
            var hitter = collision.gameObject;
            var hitted = this.gameObject;

            var rigidForce = 5000f;
            var velocityForce = 10000f;
            // When the relative velocity's z component is under 1.5, both forces scale by z / 1.5:
            // at 0.75 they halve to 2500 and 5000.
            if (collision.relativeVelocity.z < 1.5f) {
                rigidForce /= 1.5f / collision.relativeVelocity.z;
                velocityForce /= 1.5f / collision.relativeVelocity.z;
            }

            var sCar = collision.gameObject.GetComponent<SmartAICar>();
            int minforce = 50000;
            // Each component of this car's scaled local speed is clamped to 50000..500000, so a
            // sideways speed of 3 × 2500 = 7500 is raised to 50000.
            var velocity = new Vector3(Mathf.Clamp(hitted.rigidbody.transform.InverseTransformDirection(rigidbody.velocity).x * rigidForce, minforce, 500000), 0, Mathf.Clamp(hitted.rigidbody.transform.InverseTransformDirection(rigidbody.velocity).z * velocityForce, minforce, 500000));

            // Requires a SmartAICar on the AI object; a contact on its front half pushes at its
            // right force point, a rear one at its left.
            Transform direction = Mathf.Sign(hitter.transform.InverseTransformPoint(collision.contacts[0].point).z) >= 0 ? sCar.forcePosRight : sCar.forcePosLeft;
            hitter.rigidbody.AddForceAtPosition(velocity, direction.position);
            GameManager.instance.Takedown(sCar.gameObject);
        }

        if (SparksLeft != null && SparksRight != null)
        {
            var hit = new ContactPoint();
            //We initiate the variable to 0 to use it as a comparison
            float xhit = 0;
            foreach (ContactPoint contact in collision.contacts)
            {
                // xhit of 0 means nothing is chosen yet, so the first contact is always taken;
                // afterwards only contacts further right replace it.
                if (xhit != 0)
                {
                    if (transform.InverseTransformPoint(contact.point).x <= xhit)
                        continue;
                }

                //Se crea una variable de referencia que guarda el dato del contacto si la comparación es exitosa.

                hit = contact;
                xhit = transform.InverseTransformPoint(contact.point).x;
            }

            // Positive local x selects the right emitter; it moves to the contact's x and z while
            // keeping its own height.
            ParticleSystem SparksActive = transform.InverseTransformPoint(hit.point).x > 0 ? SparksRight : SparksLeft;
            SparksActive.transform.position = new Vector3(hit.point.x, SparksActive.transform.position.y, hit.point.z);

            SparksActive.enableEmission = true;
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (SparksLeft == null || SparksRight == null)
            return;

        if (collision.gameObject.tag != "AI")
            return;

        SparksLeft.enableEmission = false;
        SparksRight.enableEmission = false;
            }

}
