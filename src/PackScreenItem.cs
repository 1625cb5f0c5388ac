/*
 * Shows one pack item in a tab: its render, a type icon from itemTypes indexed by PackItem.Type,
 * its name, a single special-ability icon chosen by child name, and a bonus-coins badge. Clicking
 * the tab calls the handler given to Show.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PackScreenItem : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake. PackScreen reads it to build gamepad navigation.
    /// </summary>
    [NonSerialized]
    public Button button;

    private Image itemImg, itemIcon;
    private GameObject bonusCoinsObj;
    private Text bonusCoinsTxt;
    /// <summary>
    /// "0" hides the badge. Any other value is shown with a plus sign, so 250 appears as "+250".
    /// </summary>
    private string bonusCoins
    {
        get { return bonusCoinsTxt.text; }
        set
        {
            bonusCoinsObj.SetActive(value != "0");
            if(!bonusCoinsObj.activeSelf) return;
            bonusCoinsTxt.text = "+" + value;
        }
    }

    /// <summary>
    /// Indexed by (int)PackItem.Type: Vehicle 0, Costume 1, Pack 2.
    /// </summary>
    public Sprite[] itemTypes;

    public GameObject[] specialAbilities;
    private GameObject specialAbility;

    private Text itemName;

    private Action onSelect;

    private Image itemBorder;
    private Image itemBG;

    void Awake()
    {
        button = transform.GetComponentInChildren<Button>();
        button.onClick.AddListener(OnSelect);

        itemImg = transform.Find("ItemRender").GetComponent<Image>();
        itemIcon = transform.Find("Icon").GetComponent<Image>();
        itemName = transform.Find("Name").GetComponent<Text>();

        specialAbility = transform.Find("SpecialAbility").gameObject;
        //setup special abilities
        Transform abilityIconsRoot = transform.Find("SpecialAbility/Icons");
        // Rebuilt from the children of SpecialAbility/Icons, replacing any value set in the
        // inspector.
        specialAbilities = new GameObject[abilityIconsRoot.childCount];
        for(int i = 0; i < specialAbilities.Length; i++) specialAbilities[i] = abilityIconsRoot.GetChild(i).gameObject;

        bonusCoinsObj = transform.Find("BonusCoins").gameObject;
        bonusCoinsTxt = bonusCoinsObj.GetComponentInChildren<Text>();

        itemBG = transform.Find("BG").GetComponent<Image>();
        itemBorder = transform.Find("ItemBG").GetComponent<Image>();
    }

    public void Show(PackScreen.PackItem data, Action onPress)
    {
        onSelect = onPress;

        itemImg.sprite = data.itemImage;
        itemIcon.sprite = itemTypes[(int)data.type];
        itemName.text = data.label;

        //specail abilities
        specialAbility.SetActive(data.specialAbility != "None");
        if(specialAbility.activeSelf)
        {
            // An icon is active only when its GameObject name equals the ability string. With no
            // match, every icon is hidden but the container stays visible.
            foreach(GameObject icon in specialAbilities) icon.SetActive(icon.name == data.specialAbility);
        }

        //bonus coins
        bonusCoins = data.bonusCoins.ToString();
    }

    public void ReskinItem(Sprite sprite)
    {
        itemBorder.sprite = sprite;
        itemBG.sprite = sprite;
    }

    private void OnSelect()
    {
        // Pack tabs get a null handler, so clicking them does nothing.
        if(onSelect != null) onSelect();
    }
}
