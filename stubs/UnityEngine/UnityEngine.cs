// Stand-in for Unity's UnityEngine, which hosts this library in the game: only the members that
// PTAudioFoundation, its example and its tests call. It plays no sound: PlayDelayed prints one line.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip
    {
        public string name { get; set; }

        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.length = (float)lengthSamples / frequency;
            return clip;
        }
    }

    public class Transform
    {
        Transform m_Parent;
        List<Transform> m_Children = new List<Transform>();

        public Transform parent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                if (m_Parent != null)
                {
                    m_Parent.m_Children.Remove(this);
                }
                m_Parent = value;
                if (m_Parent != null)
                {
                    m_Parent.m_Children.Add(this);
                }
            }
        }

        public int childCount
        {
            get
            {
                return m_Children.Count;
            }
        }
    }

    public class GameObject
    {
        /// <summary>
        /// The name is ignored here, unlike Unity, where it becomes the new object's name.
        /// </summary>
        public GameObject(string name)
        {
            transform = new Transform();
        }

        public Transform transform { get; private set; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.transform = transform;
            return component;
        }
    }

    public class Component
    {
        public Transform transform { get; internal set; }
    }

    public class AudioSource : Component
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1.0f;

        /// <summary>
        /// In this stub only Stop clears this flag; in Unity it also turns false when a non-looping
        /// clip ends.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void PlayDelayed(float delay)
        {
            Console.WriteLine("AudioSource: " + clip.name + " volume " + volume + " delay " + delay.ToString("0.###"));
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
