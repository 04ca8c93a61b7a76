using System;
using UnityEngine;

namespace EduUtils.Visual
{
    /// <summary>
    /// Shows one of its children (the frames) at a time
    /// </summary>
    public class ObjectSequence : MonoBehaviour
    {
        public GameObject[] children;

        [SerializeField]
        uint currentChildIndex;

        public uint CurrentChildIndex
        {
            get { return currentChildIndex; }
        }

        public GameObject CurrentChild
        {
            get { return children[currentChildIndex]; }
        }

        public void setCurrentChildIndex(int index)
        {
            for (int i = 0; i < children.Length; i++)
            {
                children[i].SetActive(i == index);
            }
            currentChildIndex = (uint)index;
        }

        public void setCurrentChildIndex(uint index)
        {
            setCurrentChildIndex((int)index);
        }
    }

    public class ParticleSystemEvent : MonoBehaviour
    {
        public delegate void ParticlySystemDoneDelegate(ParticleSystemEvent target);

        public event ParticlySystemDoneDelegate ParticleSystemDone;

        protected void dispatchParticleSystemDone()
        {
            ParticleSystemDone?.Invoke(this);
        }
    }

    /// <summary>
    /// Destroys its object when its particles are done
    /// </summary>
    public class ParticleSystemCleaner : ParticleSystemEvent
    {
        void Update()
        {
            if (!GetComponent<ParticleSystem>().IsAlive())
            {
                dispatchParticleSystemDone();
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Shows its sprite in grey
    /// </summary>
    public class EDUGrayscale : MonoBehaviour
    {
        void Awake()
        {
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            Color c = spriteRenderer.color;
            float grey = c.r * 0.3f + c.g * 0.59f + c.b * 0.11f;
            spriteRenderer.color = new Color(grey, grey, grey, c.a);
        }
    }

    /// <summary>
    /// The time to cover a distance at the speed of distance per time
    /// </summary>
    public class TimeCalculator
    {
        readonly float distance;
        readonly float time;

        public TimeCalculator(float distance, float time)
        {
            this.distance = distance;
            this.time = time;
        }

        public float calcTime(Vector3 from, Vector3 to)
        {
            return Vector3.Distance(from, to) / distance * time;
        }
    }

    /// <summary>
    /// A bar that fills in x from 0 to 100 percent
    /// </summary>
    public class ScalingBar : MonoBehaviour
    {
        public float precentage
        {
            set
            {
                transform.localScale = new Vector3(Math.Clamp(value, 0f, 100f) / 100f, transform.localScale.y, transform.localScale.z);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }
}
