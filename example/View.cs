// Prints what a player would see: the shown screens with their texts, and while playing the ball and the next mushrooms.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class View
{
    static string F(float v) => v.ToString("0.00", CultureInfo.InvariantCulture);
    static string P(Vector2 v) => "(" + F(v.x) + ", " + F(v.y) + ")";

    public static void Print(TextWriter o)
    {
        o.WriteLine("@ " + F(Time.realtimeSinceStartup) + " s");
        if (GameScene.Canvas == null)
        {
            if (HubScene.Canvas != null) foreach (Transform t in HubScene.Canvas) Walk(t, 0, o);
            return;
        }
        foreach (Transform t in GameScene.Canvas) Walk(t, 0, o);
        if (!GameScene.GameUi.activeInHierarchy) return;

        Rigidbody2D ball = GameScene.Ball;
        var line = new StringBuilder("ball " + P(ball.position) + " v " + P(ball.velocity) + " skin <" + GameScene.BallSprite.sprite?.name + ">");
        if (GameScene.Particles.childCount > 0)
        {
            Transform fx = GameScene.Particles.GetChild(0);
            line.Append(" fx " + fx.name);
            for (int i = 0; i < fx.childCount; i++)
                if (fx.GetChild(i).GetComponent<ParticleSystem>().isPlaying) line.Append(" " + fx.GetChild(i).name);
        }
        o.WriteLine(line);
        var ahead = Object.FindObjectsOfType<MushroomController>()
            .Where(m => m.transform.position.x + 1.2f * m.transform.lossyScale.x > ball.position.x)
            .OrderBy(m => m.transform.position.x).Take(3)
            .Select(m => m.name + " " + P(m.transform.position));
        o.WriteLine("next " + string.Join("  ", ahead));
        o.WriteLine("world " + BackgroundController.Instance.currentWorld);
    }

    // One line per shown object, indented by depth; children with none of their own share their
    // parent's line. A slid-out panel shows nothing.
    static void Walk(Transform t, int depth, TextWriter o)
    {
        if (!Shown(t)) return;
        var children = t.Cast<Transform>().Where(Shown).ToList();
        string line = Describe(t.gameObject);
        if (children.All(c => !c.Cast<Transform>().Any(Shown)))
        {
            line = string.Join(" | ", children.Select(c => Describe(c.gameObject)).Prepend(line).Where(x => x != null));
            children.Clear();
        }
        if (!string.IsNullOrEmpty(line)) o.WriteLine(new string(' ', 2 * depth) + line);
        foreach (Transform child in children) Walk(child, depth + 1, o);
    }

    static bool Shown(Transform t) => t.gameObject.activeSelf
        && !(GameScene.Sliding.TryGetValue(t.gameObject, out Animator slide) && !slide.GetBool("Open"));

    static string Describe(GameObject go)
    {
        Image image = go.GetComponent<Image>();
        if (image != null && !image.enabled) return null;
        Button button = go.GetComponent<Button>();
        var s = new StringBuilder(button != null ? "[" + go.name + "]" : go.name);
        Text text = go.GetComponent<Text>();
        if (text != null && text.enabled && text.text != "") s.Append(": " + text.text);
        if (image != null && !string.IsNullOrEmpty(image.sprite?.name)) s.Append(" <" + image.sprite.name + ">");
        // Downloaded media have no name: their size tells what is shown. A hub tab shows its colour.
        else if (image?.sprite?.texture != null) s.Append(" <" + image.sprite.texture.width + "x" + image.sprite.texture.height + ">");
        if (image != null && go.GetComponent<PeldeLix.Hub.HUBButton>() != null)
            s.Append(" #" + string.Concat(new[] { image.color.r, image.color.g, image.color.b }.Select(c => ((int)(c * 255 + 0.5f)).ToString("X2"))));
        if (image != null && image.fillAmount < 1) s.Append(" " + (image.fillAmount * 100).ToString("0", CultureInfo.InvariantCulture) + "%");
        if (button != null && !button.IsInteractable()) s.Append(" (off)");
        Animator animator = go.GetComponent<Animator>();
        if (animator != null && !GameScene.Sliding.ContainsKey(go))
            foreach (string state in animator.TrueBools.Append(animator.LastTrigger).Where(x => x != null)) s.Append(" (" + state + ")");
        return s.ToString();
    }
}
