// Builds the hub scene "PeldeLixHub-Landscape" (the studio's other apps and the profile page).
using PeldeLix.API.NET;
using PeldeLix.Hub;
using PeldeLix.Hub.Apps;
using PeldeLix.Module.CrossPromotion;
using PeldeLix.Module.Language;
using StandIn.Engine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the hub scene: a canvas that carries the page controller, one shared loader label, an
/// apps page with a featured image and a grid that starts hidden, a login page and two tab buttons,
/// all parented under the canvas. The canvas is created first and kept in Canvas. Every text shown
/// gets a LocalizedTextBehaviour key rather than fixed words. The end of Build gives the controller
/// its pages and buttons in the same order as the page indexes the buttons pass to SwitchPage.
/// </summary>
public static class HubScene
{
    public static Transform Canvas;

    /// <summary>
    /// These colours are used both to paint each tab when it is built and as its HUBButton fields,
    /// so a tab's first look matches what HUBButton itself would set.
    /// </summary>
    static readonly Color ButtonSelect = new Color(1f, 0.8f, 0.2f), ButtonUnSelect = new Color(0.3f, 0.3f, 0.3f);
    static readonly Color IconSelect = new Color(0.1f, 0.1f, 0.1f), IconUnSelect = new Color(0.8f, 0.8f, 0.8f);

    public static void Build()
    {
        // Made first so its Start loads the translations before the texts' Start reads them.
        GameObject canvas = new GameObject("HubCanvas", typeof(RectTransform), typeof(Canvas), typeof(Animator));
        HubPageController controller = canvas.AddComponent<HubPageController>();
        // Canvas is published so that other code can reach the hub after Build has returned.
        Transform root = Canvas = canvas.transform;
        Label(root, "HubTitle", "HUB_TITLE");
        // One loader for the hub and its apps page: shown from the start until the apps list is filled.
        GameObject loader = Label(root, "HubLoader", "HUB_LOADING").gameObject;

        AppsPage apps = Child(root, "AppsPage").AddComponent<AppsPage>();
        GameObject field = Child(apps.transform, "FeatureField");
        Label(field.transform, "HubFeaturedTitle", "HUB_FEATURED");
        GameObject featureObject = Child(field.transform, "HubFeature", typeof(Image), typeof(Button));
        HUBFeatureImage feature = featureObject.AddComponent<HUBFeatureImage>();
        // The featured image gets its ad type, its own Image and Button, and the field that holds
        // it.
        Host.Set(feature, "AdsType", CROSSPROMOTION_TYPE.HUB_FEATURE);
        Host.Set(feature, "Image", featureObject.GetComponent<Image>());
        Host.Set(feature, "Button", featureObject.GetComponent<Button>());
        Host.Set(feature, "FeatureField", field);

        GameObject container = Child(apps.transform, "AppContainer");
        // The container starts hidden and the shared loader shows in its place.
        container.SetActive(false);
        GameObject list = Child(container.transform, "AppList", typeof(GridLayoutGroup));
        ((RectTransform)list.transform).sizeDelta = new Vector2(900, 0);
        GridLayoutGroup grid = list.GetComponent<GridLayoutGroup>();
        // With 900 wide minus 80 of padding, 820 remains: two cells take 2 * 260 + 40 = 560 and
        // three would take 860, so a row holds two icons.
        grid.cellSize = new Vector2(260, 260);
        grid.spacing = new Vector2(40, 40);
        grid.padding = new RectOffset { left = 40, right = 40, top = 40, bottom = 40 };

        // The builder returns the value of the last Host.Set, which the code uses as the
        // AppLineBehaviour prefab.
        AppLineBehaviour line = Host.Prefab(() =>
        {
            GameObject go = new GameObject("AppLine", typeof(RectTransform), typeof(Image), typeof(Button));
            AppLineBehaviour behaviour = go.AddComponent<AppLineBehaviour>();
            Host.Set(behaviour, "Icon", go.GetComponent<Image>());
            return Host.Set(behaviour, "button", go.GetComponent<Button>());
        });
        Host.Set(apps, "AppIconPrefab", line);
        Host.Set(apps, "AppList", (RectTransform)list.transform);
        Host.Set(apps, "AppContainer", container);
        Host.Set(apps, "FeatureImage", feature);
        Host.Set(apps, "Loader", loader);

        LoginPage login = Child(root, "LoginPage").AddComponent<LoginPage>();
        Label(login.transform, "HubLoginSoon", "HUB_LOGIN_SOON");
        // The login page is given the same loader object as the apps page and the controller.
        Host.Set(login, "Loader", loader);

        Transform bar = Child(root, "HubButtons").transform;
        // The page indexes 0 and 1 match the order of the pages list below, and only the first tab
        // starts selected.
        HUBButton appsButton = HubButton(bar, "HubApps", "HUB_APPS", controller, 0, true);
        HUBButton profileButton = HubButton(bar, "HubProfile", "HUB_PROFILE", controller, 1, false);

        Host.Set(controller, "HubRootAnimator", canvas.GetComponent<Animator>());
        Host.Set(controller, "pages", new System.Collections.Generic.List<AbstractPage> { apps, login });
        Host.Set(controller, "buttons", new System.Collections.Generic.List<HUBButton> { appsButton, profileButton });
        Host.Set(controller, "Loader", loader);
    }

    // A tab button: its colours show the selected page (the scene shows the first one selected).
    static HUBButton HubButton(Transform parent, string name, string key, HubPageController controller, int page, bool selected)
    {
        GameObject go = Child(parent, name, typeof(Image), typeof(Button));
        Image background = go.GetComponent<Image>();
        Image icon = Child(go.transform, name + "Icon", typeof(Image)).GetComponent<Image>();
        icon.sprite = Sprite.Create(new Texture2D(96, 96), new Rect(0, 0, 96, 96), new Vector2(.5f, .5f));
        // The first four characters of the key are dropped: "HUB_APPS" gives "apps" and
        // "HUB_PROFILE" gives "profile"; a key shorter than four characters would throw.
        icon.sprite.name = key.Substring(4).ToLowerInvariant();
        Text text = Label(go.transform, name + "Label", key);
        background.color = selected ? ButtonSelect : ButtonUnSelect;
        // The icon and the label always share one colour.
        icon.color = text.color = selected ? IconSelect : IconUnSelect;
        // page is captured per button, so each tab switches to its own page.
        go.GetComponent<Button>().onClick.AddListener(() => controller.SwitchPage(page));

        HUBButton hub = go.AddComponent<HUBButton>();
        Host.Set(hub, "ButtonSelect", ButtonSelect);
        Host.Set(hub, "ButtonUnSelect", ButtonUnSelect);
        Host.Set(hub, "IconSelect", IconSelect);
        Host.Set(hub, "IconUnSelect", IconUnSelect);
        Host.Set(hub, "button", background);
        Host.Set(hub, "icon", icon);
        return Host.Set(hub, "text", text);
    }

    static Text Label(Transform parent, string name, string key)
    {
        GameObject go = Child(parent, name, typeof(Text));
        // The key is set right after the component is added, before any frame runs.
        go.AddComponent<LocalizedTextBehaviour>().LocalizedKey = key;
        return go.GetComponent<Text>();
    }

    static GameObject Child(Transform parent, string name, params System.Type[] components)
    {
        // RectTransform always comes first; with no extra types the object has only a
        // RectTransform.
        System.Type[] types = new System.Type[components.Length + 1];
        types[0] = typeof(RectTransform);
        components.CopyTo(types, 1);
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent, false);
        return go;
    }
}
