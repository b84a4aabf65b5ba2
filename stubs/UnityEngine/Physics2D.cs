// Stand-in for the part of Unity's 2D physics that the scripts use (the waiting room's coaches and its
// computer): every frame, after FixedUpdate, a Rigidbody2D moves its object by velocity * deltaTime, and
// two BoxCollider2D boxes (one of them on a Rigidbody2D's object) that start or stop overlapping send
// OnTriggerEnter2D / OnTriggerExit2D(Collider2D other) to the behaviours of both objects. No forces, no
// solid collisions, no rotation or scale.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public Vector2 offset { get; set; }

        internal bool Overlaps(BoxCollider2D o)
        {
            Vector2 d = (Vector2)(transform.position - o.transform.position) + offset - o.offset;
            return Mathf.Abs(d.x) * 2 < size.x + o.size.x && Mathf.Abs(d.y) * 2 < size.y + o.size.y;
        }
    }

    internal static class Physics2DStep
    {
        static readonly HashSet<(BoxCollider2D, BoxCollider2D)> s_Touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();

        static bool Live(Component c) => !c.m_Destroyed && c.gameObject.activeInHierarchy && (c is not Behaviour b || b.enabled);

        internal static void Step()
        {
            var objects = Engine.Objects.Where(g => g.activeInHierarchy).ToList();
            foreach (var body in objects.SelectMany(g => g.GetComponents<Rigidbody2D>()))
                body.transform.position += (Vector3)(body.velocity * Time.deltaTime);

            var boxes = objects.SelectMany(g => g.GetComponents<BoxCollider2D>()).Where(Live).ToList();
            var now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    var (a, b) = (boxes[i], boxes[j]);
                    if (a.gameObject == b.gameObject || !a.GetComponent<Rigidbody2D>() && !b.GetComponent<Rigidbody2D>() || !a.Overlaps(b)) continue;
                    now.Add((a, b));
                    if (!s_Touching.Contains((a, b))) Tell(a, b, "OnTriggerEnter2D");
                }
            foreach (var (a, b) in s_Touching.Where(p => !now.Contains(p)).ToList())
                if (Live(a) && Live(b)) Tell(a, b, "OnTriggerExit2D");
            s_Touching.Clear();
            s_Touching.UnionWith(now);
        }

        static void Tell(BoxCollider2D a, BoxCollider2D b, string message)
        {
            a.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
            b.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
        }

        internal static void Reset() => s_Touching.Clear();
    }
}
