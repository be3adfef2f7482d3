// Stand-in for the game's HUD, written for the mods in this repo: food rows with timers and the guardian power display.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public RectTransform m_foodRoot;
    public Image[] m_foodIcons;
    public TMP_Text[] m_foodTime;
    public Image m_gpIcon;
    public TMP_Text m_gpName, m_gpCooldown;

    public static Hud Create()
    {
        // The game loads its HUD from its scene; this stub builds it in code with fixed positions
        // and exactly three food rows.
        var root = GuiBuild.Rect("hud", null, 0, 0, 1920, 1080);
        var hud = instance = root.gameObject.AddComponent<Hud>();
        var health = GuiBuild.Rect("healthpanel", root, -880, -400, 200, 200);
        hud.m_foodRoot = GuiBuild.Rect("Food", health, 60, 0, 50, 150);
        hud.BuildFood();
        var gp = GuiBuild.Rect("GuardianPower", root, -860, -240, 240, 60);
        hud.m_gpIcon = GuiBuild.Rect("Icon", gp, -90, 0, 48, 48, typeof(Image)).GetComponent<Image>();
        hud.m_gpName = GuiBuild.Text("Name", gp, "", 30, 10, 160, 20);
        hud.m_gpCooldown = GuiBuild.Text("TimeText", gp, "", 30, -12, 160, 20);
        return hud;
    }

    void BuildFood()
    {
        m_foodIcons = new Image[3];
        m_foodTime = new TMP_Text[3];
        for (int i = 0; i < 3; i++)
        {
            var row = GuiBuild.Rect("food" + i, m_foodRoot, 0, 46 - i * 46, 42, 42, typeof(Image));
            m_foodIcons[i] = GuiBuild.Rect("foodicon", row, 0, 0, 32, 32, typeof(Image)).GetComponent<Image>();
            m_foodTime[i] = GuiBuild.Text("time", row, "", 50, 0, 60, 24);
        }
    }

    public void RebuildFood()
    {
        foreach (Transform row in m_foodRoot) Destroy(row.gameObject);
        BuildFood();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        var foods = Player.m_localPlayer ? Player.m_localPlayer.m_foods : null;
        for (int i = 0; i < m_foodIcons.Length; i++)
        {
            var food = foods != null && i < foods.Count ? foods[i] : null;
            m_foodIcons[i].gameObject.SetActive(food != null);
            m_foodTime[i].gameObject.SetActive(food != null);
            if (food == null) continue;
            m_foodIcons[i].sprite = food.m_item.GetIcon();
            m_foodTime[i].text = (int)food.m_time / 60 + "m";
        }
    }
}
