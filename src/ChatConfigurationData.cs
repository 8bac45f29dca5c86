/*
 * Chat settings asset holding the default tabs, the ordered list of chat modes with their
 * localization keys and colors, and fixed colors for the system, whisper and NPC channels. A chat
 * mode's position in chatModeLocalizations is the index used by GetChatModeAtIndex and
 * GetIndexOfChatMode. The lists built by GetChatModeDisplayValues and GetChatModeSlashCommands
 * follow the same order, so a selected index maps back to its mode. The asset stores only keys,
 * and text is localized on request through the localization state that callers pass in.
 */
using LansaLix.Ares.Networking;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix {

[CreateAssetMenu(fileName = "ChatConfigurationData", menuName = "Artemis/ChatConfigurationData")]
public sealed class ChatConfigurationData : ScriptableObject
{
    [SerializeField]
    private List<TabCollection> defaultTabs = new List<TabCollection>();

    /// <summary>
    /// Order matters, because a list position is the chat mode index shared by the lookup and
    /// display methods.
    /// </summary>
    [SerializeField]
    private List<ChatModeCollection> chatModeLocalizations = new List<ChatModeCollection>();

    [SerializeField]
    private Color systemDisplayColor = Color.white;

    [SerializeField]
    private Color whisperDisplayColor = Color.white;

    [SerializeField]
    private Color npcChatDisplayColor = new Color( 0.8f, 0.8f, 0.8f, 1 );

    public IReadOnlyList<TabCollection> GetDefaultTabsRo()
    {
        return defaultTabs;
    }

    public int GetNumChatModeLocalizations()
    {
        return chatModeLocalizations.Count;
    }

    /// <summary>
    /// Any index outside 0..Count-1 logs an error and yields ChatMode.Local; when the list is
    /// empty, that means every index.
    /// </summary>
    public WebSocketMessage.ChatMode GetChatModeAtIndex( int index )
    {
        if ( index >= 0 && index < chatModeLocalizations.Count )
            return chatModeLocalizations[index].ChatMode;
        else
        {
            Log.Error( LogGroups.UI, $"Tried to access an out of range chat mode at index {index}, falling back to General chat." );
            return WebSocketMessage.ChatMode.Local;
        }
    }

    /// <summary>
    /// A linear search returns the first matching position, so a duplicated mode resolves to its
    /// earliest entry; an absent mode gives -1.
    /// </summary>
    public int GetIndexOfChatMode( WebSocketMessage.ChatMode chatMode )
    {
        for ( int i = 0; i < chatModeLocalizations.Count; i++ )
            if ( chatModeLocalizations[i].ChatMode == chatMode )
                return i;

        return -1;
    }

    /// <summary>
    /// Builds two new parallel lists in list order, so index i of names and index i of colors
    /// describe the same chat mode.
    /// </summary>
    public void GetChatModeDisplayValues( LocalizationSystem.State.IReadonly localizationRo, out List<string> names, out List<Color> colors )
    {
        names = new List<string>();
        colors = new List<Color>();
        foreach ( ChatModeCollection chatModeCollection in chatModeLocalizations )
        {
            names.Add( localizationRo.Localize( chatModeCollection.DisplayNameKey ) );
            colors.Add( chatModeCollection.DisplayColor );
        }
    }

    /// <summary>
    /// Clears the caller's list first so repeated calls do not pile up entries, then adds one
    /// localized command and shortcut per chat mode.
    /// </summary>
    public void GetChatModeSlashCommands( LocalizationSystem.State.IReadonly localizationRo, List<ChatModeSlashCommandLocalized> slashCommands )
    {
        slashCommands.Clear();
        foreach ( ChatModeCollection chatModeCollection in chatModeLocalizations )
        {
            slashCommands.Add( new ChatModeSlashCommandLocalized()
            {
                chatMode = chatModeCollection.ChatMode,
                slashCommandLocalized = localizationRo.Localize( chatModeCollection.SlashCommandKey ),
                slashCommandShortcutLocalized = localizationRo.Localize( chatModeCollection.SlashCommandShortcutKey )
            } );
        }
    }

    /// <summary>
    /// The channel string wins over the mode: "system", "dm" and "npcchat" return their fixed
    /// colors whatever chatMode is. Otherwise the first entry with a matching mode supplies the
    /// color, and an unknown mode logs a warning and returns white.
    /// </summary>
    public Color GetColor( WebSocketMessage.ChatMode chatMode, string channel )
    {
        if ( channel == "system" )
            return systemDisplayColor;
        else if ( channel == "dm" )
            return whisperDisplayColor;
        else if ( channel == "npcchat" )
            return npcChatDisplayColor;

        foreach ( var mode in chatModeLocalizations )
            if ( mode.ChatMode == chatMode )
                return mode.DisplayColor;

        Log.Warning( LogGroups.UI, $"Could not find chat color for {chatMode}: defaulting to white." );
        return Color.white;
    }

    /// <summary>
    /// An inspector-authored tab: a localization key for its name plus community and system filter
    /// flags.
    /// </summary>
    [System.Serializable]
    public sealed class TabCollection
    {
        [SerializeField, Localize]
        private string tabName = string.Empty;

        [SerializeField]
        private ChatCommunityFilterType communityFilters;

        [SerializeField]
        private ChatSystemFilterType systemFilters;

        public string TabNameKey => tabName;
        public ChatCommunityFilterType CommunityFilters => communityFilters;
        public ChatSystemFilterType SystemFilters => systemFilters;
    }

    /// <summary>
    /// An inspector-authored chat mode; its string fields are localization keys, resolved later by
    /// the parent asset's methods.
    /// </summary>
    [System.Serializable]
    public sealed class ChatModeCollection
    {
        [SerializeField]
        private WebSocketMessage.ChatMode chatMode;

        [SerializeField, Localize]
        private string displayName = string.Empty;

        [SerializeField, Localize]
        private string slashCommand = string.Empty;

        [SerializeField, Localize]
        private string slashCommandShortcut = string.Empty;

        [SerializeField]
        private Color displayColor = Color.white;

        public WebSocketMessage.ChatMode ChatMode => chatMode;
        public string DisplayNameKey => displayName;
        public string SlashCommandKey => slashCommand;
        public string SlashCommandShortcutKey => slashCommandShortcut;
        public Color DisplayColor => displayColor;
    }

    /// <summary>
    /// Result type filled by GetChatModeSlashCommands; it holds already localized text rather than
    /// keys.
    /// </summary>
    public sealed class ChatModeSlashCommandLocalized
    {
        public WebSocketMessage.ChatMode chatMode;
        public string slashCommandLocalized = string.Empty;
        public string slashCommandShortcutLocalized = string.Empty;
    }
}

}
