/*
 * Flies a jet model past a strike point. Airstrike activates it and sets a fixed-height heading,
 * and Update moves it each frame until it is far enough away to deactivate.
 */
using UnityEngine;

namespace Vietnam.Units
{
    public class Phantom : MonoBehaviour
    {
        Vector3 Direction;
        Vector3 Target;

        public float JetSpeed = 20f;
        public float JetHeight = 3f;

        public void Airstrike(Vector3 Position)
        {
            gameObject.SetActive(true);
            Target = Position;
            Target.y = JetHeight;

            Direction = Quaternion.AngleAxis(Random.Range(-30, 30), Vector3.up) * Vector3.left * JetSpeed;
            // Direction is already scaled by speed, so the jet starts 0.7 seconds before the
            // target: 14 units back at speed 20.
            transform.position = Target - Direction * 0.7f;
            transform.forward = Direction;
        }

        public void Update()
        {
            transform.position += Direction * Time.deltaTime;

            // Compares squared distances, so it hides beyond 2 * JetSpeed from the target, which
            // is 40 units at speed 20.
            if (Vector3.SqrMagnitude(transform.position - Target) > JetSpeed * JetSpeed * 4)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
