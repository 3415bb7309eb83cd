using System.Linq;
using System.Text;
using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Stats;
using _ValsaDex.Scripts.Unlocks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// One button used for several kinds of entry; each Init overload sets which fields OnClick and
    /// GetTooltip act on.
    /// </summary>
    public class UnlockableButton : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textMeshProUGUI;
        [SerializeField] private TextMeshProUGUI statValue;
        [SerializeField] private Image iconImage;
        [SerializeField] private Image slotImage;
        [SerializeField] private GameObject notice;
        [SerializeField] private Image star;
        private UnlockManager _unlockManager;
        private LevelController _levelController;
        private Unlock _unlock;
        private Stat _stat;
        private CraftOptionManager _craftOptionManager;
        private JsonStatUnlock _jsonStat;
        private JsonItemUnlock _jsonItem;
        private JsonStatRuntime _jsonStatRuntime;
        private JsonAbilityUnlock _jsonAbility;
        private MouseEnterExitEvents mouseEnterExitEvents;
        private int _level;
        private int _allocated;
        private BestiaryManager _bestiaryManager;
        private BeastStatRuntime _beastRuntime;
        /// <summary>
        /// Level zero, locked and not-maxed entries are drawn in this dark grey.
        /// </summary>
        private Color32 _levelZeroColor = new Color32(60,60,60, 255);
        private Color32 _worseColor = new Color32(100,100,100,255);
        private Color32 damageColor = new Color32(85,255,89,255);
        private Color32 defenceColor = new Color32(255,81,69,255);
        private Color32 resourceColor = new Color32(255,255,85,255);
        private Color32 utilityColor = new Color32(144,144,144,255);
        private Color32 uniqueColor = new Color32(54,87,255,255);
        private Color32 rareColor = new Color32(240,112,255,255);

        /// <summary>
        /// For an unlock: the icon is coloured only when the unlock is taken or can be bought, and
        /// the star is white once it is taken.
        /// </summary>
        public void Init(UnlockManager unlockManager, Unlock unlock)
        {
            _unlockManager = unlockManager;
            _unlock = unlock;
            textMeshProUGUI.text = "";
            
            iconImage.sprite = _unlock.Icon;
            iconImage.gameObject.SetActive(true);

            // A skipped unlock counts as already taken.
            if (_unlock.Skip)
            {
                iconImage.color = _unlock.GetColor();
                slotImage.color = Color.white;
            }
            else
            {
                slotImage.color = _levelZeroColor;
            }

            var purchasable = unlockManager.CanBePurchased(unlock);
            notice.SetActive(purchasable);
            star.color = unlock.Skip ? Color.white : (Color)_levelZeroColor;

            // Placed after the skip branch so a buyable unlock gets its colour even when not yet
            // taken.
            if (purchasable)
            {
                iconImage.color = _unlock.GetColor();
            }
        }
        
        /// <summary>
        /// Each craft Init clears the other entry fields so OnClick and GetTooltip act on this
        /// entry only.
        /// </summary>
        public void Init(CraftOptionManager craftOptionManager, JsonStatUnlock jsonStat)
        {
            _craftOptionManager = craftOptionManager;
            _jsonStat = jsonStat;
            _jsonItem = null;
            _jsonStatRuntime = null;
            _jsonAbility = null;
            textMeshProUGUI.text = "";
            textMeshProUGUI.color = Color.white;

            if (jsonStat.Json.Json.spriteIcon is not null)
            {
                iconImage.sprite = jsonStat.Json.Json.spriteIcon;
                iconImage.gameObject.SetActive(true);
            }
            else
            {
                iconImage.gameObject.SetActive(false);
            }
            
            // Only the first tag sets the slot colour; an empty tag list throws here.
            slotImage.color = GetTagColor(jsonStat.Json.Json.tags[0]);
            notice.SetActive(craftOptionManager.CanBePurchased(jsonStat));
        }

        /// <summary>
        /// Dims the icon to grey for entries that are not the best option.
        /// </summary>
        public void TextColor(bool best)
        {
            if (best)
            {
                iconImage.color = Color.white;
            }
            else
            {
                iconImage.color = Color.grey;
            }
        }
        
        public void Init(CraftOptionManager craftOptionManager, JsonItemUnlock jsonItem)
        {
            _craftOptionManager = craftOptionManager;
            _jsonItem = jsonItem;
            _jsonStat = null;
            _jsonStatRuntime = null;
            _jsonAbility = null;
            textMeshProUGUI.text = "";

            if (jsonItem.Json.spriteIcon is not null)
            {
                iconImage.sprite = jsonItem.Json.spriteIcon;
                iconImage.gameObject.SetActive(true);
            }
            else
            {
                iconImage.gameObject.SetActive(false);
            }
            
            notice.SetActive(craftOptionManager.CanBePurchased(jsonItem));
        }
        
        /// <summary>
        /// The level is shown as text, and at level 0 the icon is greyed.
        /// </summary>
        public void Init(CraftOptionManager craftOptionManager, JsonStatRuntime jsonStatRuntime)
        {
            _craftOptionManager = craftOptionManager;
            _jsonStatRuntime = jsonStatRuntime;
            _jsonStat = null;
            _jsonItem = null;
            _jsonAbility = null;
            textMeshProUGUI.text = "Lv " + _jsonStatRuntime.Level.ToString("n0");
            if (jsonStatRuntime.Json.spriteIcon is not null)
            {
                iconImage.sprite = jsonStatRuntime.Json.spriteIcon;
                iconImage.gameObject.SetActive(true);
                // The slot colour is set only when an icon exists; otherwise the slot keeps its
                // last colour.
                slotImage.color = GetTagColor(jsonStatRuntime.Json.tags[0]);
                if (_jsonStatRuntime.Level == 0)
                {
                    iconImage.color = _levelZeroColor;
                }
                else
                {
                    iconImage.color = Color.white;
                }
            }
            else
            {
                iconImage.gameObject.SetActive(false);
            }
            var purchasable = craftOptionManager.CanBePurchased(jsonStatRuntime);
            notice.SetActive(purchasable);
            // The star is white only at max level.
            star.color = jsonStatRuntime.IsMaxLevel ? Color.white : (Color)_levelZeroColor;
        }
        
        /// <summary>
        /// For a bestiary entry: the text is "W" plus the highest wave reached, and the star is
        /// white once the beast is cleared.
        /// </summary>
        public void Init(BestiaryManager bestiaryManager, BeastStatRuntime jsonItem)
        {
            _bestiaryManager = bestiaryManager;
            _beastRuntime = jsonItem;
            textMeshProUGUI.text = "W" + _beastRuntime.BestiaryStats.maxWave.ToString("n0");

            if (_beastRuntime.Json.AnimationSoIdle is not null)
            {
                // The icon is the first frame of the idle animation; an empty frame array throws.
                iconImage.sprite = _beastRuntime.Json.AnimationSoIdle.FrameArray[0];
                iconImage.gameObject.SetActive(true);
                iconImage.color = Color.white;
            }
            else
            {
                iconImage.gameObject.SetActive(false);
            }

            star.color = jsonItem.BestiaryStats.Cleared ? Color.white : (Color)_levelZeroColor;
        }
        
        public void Init(CraftOptionManager craftOptionManager, JsonAbilityUnlock jsonItem)
        {
            _craftOptionManager = craftOptionManager;
            _jsonAbility = jsonItem;
            _jsonItem = null;
            _jsonStat = null;
            _jsonStatRuntime = null;
            textMeshProUGUI.text = "";
            iconImage.sprite = _jsonAbility.Json.Icon;
            iconImage.gameObject.SetActive(true);
            
            notice.SetActive(craftOptionManager.CanBePurchased(jsonItem));
        }
        
        /// <summary>
        /// For a character stat: matching is on the display name, and the first match decides the
        /// value format.
        /// </summary>
        public void Init(LevelController levelController, Stat stat)
        {
            _levelController = levelController;
            _stat = stat;
            textMeshProUGUI.text = _stat.displayName;

            // Level shows the raw multiplier sum with no percent sign.
            if (_stat.displayName == "Level")
            {
                statValue.text = _stat.GetMultiplierSum();
            }
            else
            if (_stat.displayName == "Life Per Second")
            {
                var color = Color.white;
                // Green when positive, red when negative and white at zero; the rate stats use the
                // same rule.
                if (_stat.statController.LifePerSecond > 0)
                {
                    color = Color.green;
                }
                else if (_stat.statController.LifePerSecond < 0)
                {
                    color = Color.red;
                }
                statValue.text = ColorString(_stat.statController.LifePerSecond.ToString("f2"), color);
            }
            else
            if (_stat.displayName == "Mana Per Second")
            {
                var color = Color.white;
                if (_stat.statController.ManaPerSecond > 0)
                {
                    color = Color.green;
                }
                else if (_stat.statController.ManaPerSecond < 0)
                {
                    color = Color.red;
                }
                statValue.text = ColorString(_stat.statController.ManaPerSecond.ToString("f2"), color);
            }
            else
            if (_stat.statDefinition.tags.Contains("nonnumeric"))
            {
                // Non-numeric stats show as flags: 0 is "No" and any other value is a green "Yes".
                statValue.text = (_stat.value == 0) ? "No" : ColorString("Yes", Color.green);
            }
            else if (_stat.statDefinition.baseModifiers.Count > 0)
            {
                var color = Color.white;
                if (_stat.value > 0)
                {
                    color = Color.green;
                }
                else if (_stat.value < 0)
                {
                    color = Color.red;
                }
                statValue.text = ColorString(_stat.value.ToString("n0"), color);
            }
            else
            {
                statValue.text = _stat.GetMultiplierSum() + "%";
            }

            iconImage.sprite = stat.icon;
            iconImage.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// For an attribute: the level and allocated points come from the current character, keyed
        /// by statDefId; a missing key throws.
        /// </summary>
        public void Init(LevelController levelController, JsonStatRuntime jsonStatRuntime)
        {
            _levelController = levelController;
            _jsonStatRuntime = jsonStatRuntime;
            _jsonStat = null;
            _jsonItem = null;
            _jsonAbility = null;
            _level = levelController.CurrentCharacterAttributes.AttributeLevel[_jsonStatRuntime.statDefId];
            _allocated = levelController.CurrentCharacterAttributes.AttributeAllocated[_jsonStatRuntime.statDefId];
            textMeshProUGUI.text = "Lv " + _level.ToString("n0");

            if (jsonStatRuntime.Json.spriteIcon is not null)
            {
                iconImage.sprite = jsonStatRuntime.Json.spriteIcon;
                iconImage.gameObject.SetActive(true);
                slotImage.color = GetTagColor(jsonStatRuntime.Json.tags[0]);
                iconImage.color = Color.white;
            }
            else
            {
                iconImage.gameObject.SetActive(false);
            }
            
            var purchasable = levelController.CurrentCharacterAttributes.CanBuy(_jsonStatRuntime);
            notice.SetActive(purchasable);
        }

        /// <summary>
        /// Unknown tags fall back to white.
        /// </summary>
        private Color GetTagColor(string statDefinitionTag)
        {
            return statDefinitionTag switch
            {
                "damage" => damageColor,
                "defence" => defenceColor,
                "resource" => resourceColor,
                "utility" => utilityColor,
                "unique" => uniqueColor,
                "rare" => rareColor,
                _ => Color.white
            };
        }

        private Color GetTypeColor(Scriptable.EnemyType jsonEnemyType)
        {
            return jsonEnemyType switch
            {
                Scriptable.EnemyType.None => Color.white,
                Scriptable.EnemyType.Physical => utilityColor,
                Scriptable.EnemyType.Fire => defenceColor,
                Scriptable.EnemyType.Cold => uniqueColor,
                Scriptable.EnemyType.Lightning => resourceColor,
                Scriptable.EnemyType.Chaos => rareColor,
                _ => Color.white
            };
        }


        /// <summary>
        /// Every set entry gets a call, so stale fields from an earlier Init of another kind also
        /// fire here; the unlock and bestiary fields are never cleared by the other overloads.
        /// </summary>
        public void OnClick()
        {
            if (_unlockManager is not null)
            {
                _unlockManager.UpdateInfo(_unlock);
            }
            if (_jsonStat is not null)
            {
                _craftOptionManager.UpdateInfo(_jsonStat);
            }
            if (_jsonItem is not null)
            {
                _craftOptionManager.UpdateInfo(_jsonItem);
            }
            if (_jsonStatRuntime is not null)
            {
                // A stat runtime can come from crafting or from attributes; whichever controller
                // is set gets the update.
                if (_craftOptionManager is not null)
                {
                    _craftOptionManager.UpdateInfo(_jsonStatRuntime);
                }
                if (_levelController is not null)
                {
                    _levelController.UpdateInfo(_jsonStatRuntime);
                }
            }
            if (_jsonAbility is not null)
            {
                _craftOptionManager.UpdateInfo(_jsonAbility);
            }
            if (_bestiaryManager is not null)
            {
                _bestiaryManager.UpdateInfo(_beastRuntime);
            }
            if (_stat is not null)
            {
                _levelController.UpdateInfo(_stat);
            }
        }
        /// <summary>
        /// MouseEnterExitEvents must be on this same object, and these handlers are not removed on
        /// disable.
        /// </summary>
        private void OnEnable()
        {
            if (mouseEnterExitEvents is null)
            {
                mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }
            mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            mouseEnterExitEvents.OnSelectEvent += OnSelected;
        }
        
        private void OnMouseEnter()
        {
            var str = new StringBuilder();
            str.Append(GetTooltip());
            TooltipUI.Instance?.Show(str.ToString(), 0f, null, false);
        }

        /// <summary>
        /// Builds the tooltip text by appending the parts for each entry field that is set.
        /// </summary>
        private string GetTooltip()
        {
            var str = new StringBuilder();
            if (_jsonStatRuntime is not null)
            {
                if (_craftOptionManager is not null)
                {
                    str.Append(_jsonStatRuntime.CurrentStatInfo());
                    if (!_jsonStatRuntime.IsMaxLevel)
                    {
                        // The next-upgrade preview and its cost appear only below max level.
                        str.Append("\n\n-----Next Upgrade-----\n\n" + _jsonStatRuntime.SelectedStatInfo());
                        str.Append("\n" + _jsonStatRuntime.Cost());
                    }
                    else
                    {
                        str.Append("\n\nMAX LEVEL REACHED!");
                    }
                }

                if (_levelController is not null)
                {
                    str.Append(_jsonStatRuntime.CurrentAttributeInfo(_level, _allocated));
                }
            }
            if (_unlockManager is not null)
            {
                str.Append(_unlock.GetDescription());
                if (_unlock.Skip)
                {
                    str.Append("\n\nUNLOCKED!");
                }
                else
                {
                    str.Append("\n\n-----Requirement-----" + _unlock.GetRequirements());
                    str.Append("\n\n-----Reward-----" + _unlock.GetRewards());
                }
            }
            if (_bestiaryManager is not null)
            {
                str.Append(_beastRuntime.CurrentStatInfo());
            }
            if (_jsonStat is not null)
            {
                str.Append(_jsonStat.SelectedStatInfo())
                    .AppendLine()
                    .AppendLine();
                str.Append(_jsonStat.Cost());
            }
            if (_jsonItem is not null)
            {
                str.Append(_jsonItem.SelectedStatInfo())
                    .AppendLine()
                    .AppendLine();
                str.Append(_jsonItem.Cost());
            }
            
            if (_jsonAbility is not null)
            {
                str.Append(_jsonAbility.SelectedStatInfo())
                    .AppendLine()
                    .AppendLine();
                str.Append(_jsonAbility.Cost());
            }
            // The click hint is added for every entry type except character stats.
            str.Append(ColorString("\n\nClick to show more information", Color.gray));
            if (_stat is not null)
            {
                // For a character stat, everything above is thrown away and only the stat info is
                // shown.
                str = new StringBuilder();
                str.Append(_stat.GetStatInfo());
            }
            return str.ToString();
        }
        
        private void OnMouseExit()
        {
            TooltipUI.Instance?.Hide();
        }
        
        private void OnSelected(Vector3 position)
        {
            var str = new StringBuilder();
            str.Append(GetTooltip());
            // Selecting shows the same text as hovering, but pinned at this button.
            TooltipUI.Instance?.ShowSelected(str.ToString(), transform.position, gameObject, 0f, false);
        }
        
        private string ColorString(string text, Color color)
        {
            // Builds a TextMeshPro rich-text colour tag from the RGBA hex, for example green gives
            // "<color=#00FF00FF>".
            return "<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + text + "</color>";
        }
    }
}
