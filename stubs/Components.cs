// Stand-in for Unity's camera, animator, audio, sprite, UI, video and tilemap components, not
// Unity's code: the members the game's scripts and its start use, with no art and no sound.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The fixed screen, in pixels, with the camera at its centre.
        public const int width = 1920, height = 1080;

        public static Camera main => GameObject.Scene().Where(go => go.tag == "MainCamera").Select(go => go.GetComponent<Camera>()).FirstOrDefault();

        float pixelsPerUnit => GetComponent<U2D.PixelPerfectCamera>().assetsPPU;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (position.x - width / 2f) / pixelsPerUnit, centre.y + (position.y - height / 2f) / pixelsPerUnit, centre.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 centre = transform.position;
            return new Vector3((position.x - centre.x) * pixelsPerUnit + width / 2f, (position.y - centre.y) * pixelsPerUnit + height / 2f, position.z - centre.z);
        }
    }

    public class Animator : Behaviour
    {
        // What each state does to its object, t seconds after it began: the scene supplies these clips.
        public readonly Dictionary<string, Action<float>> clips = new Dictionary<string, Action<float>>();
        float since;

        public string state { get; private set; }

        public void Play(string stateName)
        {
            if (stateName != state)
            {
                state = stateName;
                since = Time.time;
            }
        }

        internal void Evaluate()
        {
            if (state != null && clips.TryGetValue(state, out Action<float> clip))
            {
                clip(Time.time - since);
            }
        }
    }

    // A blank placeholder for a sound: a name and a length.
    public class AudioClip : Object
    {
        public readonly float length;

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        // Every clip played, by whom and when, for the start to show.
        public static readonly List<(AudioSource source, AudioClip clip, float time)> played = new List<(AudioSource, AudioClip, float)>();
        float until;

        public bool isPlaying => Time.time < until;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1)
        {
            played.Add((this, clip, Time.time));
            until = Math.Max(until, Time.time + clip.length);
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color = new Color(1, 1, 1);
        public bool flipY;
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public float value, maxValue;
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public double length;
    }
}

namespace UnityEngine.U2D
{
    public class PixelPerfectCamera : Behaviour
    {
        public int assetsPPU = 100;
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object { }

    public class Tilemap : Component
    {
        internal readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                tiles.Remove(position);
            }
            else
            {
                tiles[position] = tile;
            }
        }

        public TileBase GetTile(Vector3Int position)
        {
            return tiles.GetValueOrDefault(position);
        }

        // Cells of 1 unit from the tilemap's position.
        public Vector3Int WorldToCell(Vector3 position)
        {
            Vector3 local = position - transform.position;
            return new Vector3Int((int)MathF.Floor(local.x), (int)MathF.Floor(local.y), (int)MathF.Floor(local.z));
        }
    }

    public class TilemapCollider2D : Collider2D
    {
        internal override IEnumerable<(Vector2 min, Vector2 max)> Boxes()
        {
            Vector2 origin = transform.position;
            return GetComponent<Tilemap>().tiles.Keys.Select(cell => (origin + new Vector2(cell.x, cell.y), origin + new Vector2(cell.x + 1, cell.y + 1)));
        }
    }
}
