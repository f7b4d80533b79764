/*
 * Fills a bound collection of emoji view models on a background task and raises an event when the
 * user clicks one. The constructor registers a shared lock with WPF collection synchronization
 * before starting the task. That lets the task add items off the UI thread while the binding
 * engine reads the collection under the same lock. The click handler reads the clicked button's
 * Tag and forwards a matching view model to subscribers of ChooseEmoji.
 */
using AlvoLio.Delegates;
using AlvoLio.Helper;
using AlvoLio.Model;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AlvoLio.Windows
{
    public partial class EmojisWindow : Window
    {
        /// <summary>
        /// Raised with the view model of the clicked emoji button; subscribers receive the same
        /// instance that sits in the collection.
        /// </summary>
        public event SymbolEmojiEventHandler ChooseEmoji;

        /// <summary>
        /// Returns the same instance the background task fills, so anything bound to it sees
        /// entries appear one at a time while the window is already open.
        /// </summary>
        public ObservableCollection<SymbolEmojiViewModel> EmojiModelCollection => emojiModelCollection;
        /// <summary>
        /// The array is built only on the first read of Value, which happens inside the background
        /// task rather than on the UI thread; entries are added in this order and repeated strings
        /// yield repeated entries.
        /// </summary>
        readonly Lazy<string[]> emojis = new Lazy<string[]>(() => { return new string[] { "👎", "👍", "💯", "🎱", "🅰️", "🆎", "🔤", "🔡", "🉑", "🚡", "✈️", "⏰", "👽", "🚑", "⚓", "👼", "💢", "😠", "😧", "🐜", "🍎", "♒", "♈", "◀️", "⏬", "⏫", "⬇️", "🔽", "▶️", "⤵️", "⤴️", "⬅️", "↙️", "↘️", "➡️", "↪️", "⬆️", "↕️", "🔼", "↖️", "↗️", "🔃", "🔄", "🎨", "🚛", "😲", "🏧", "🅱️", "👶", "🍼", "🐤", "🚼", "🛄", "🎈", "☑️", "🎍", "🍌", "‼️", "🏦", "📊", "💈", "⚾", "🏀", "🛀", "🛁", "🔋", "🐻", "🍺", "🍻", "🐞", "🔰", "🔔", "🍱", "🚴", "🚲", "👙", "🐦", "🎂", "⚫", "🃏", "✒️", "🔲", "🌼", "🐡", "📘", "🚙", "💙", "😊", "🐗", "⛵", "💣", "📖", "🔖", "📑", "📚", "💥", "👢", "💐", "🙇", "🎳", "👦", "🍞", "👰", "🌉", "💼", "💔", "🐛", "💡", "🚅", "🚄", "🚌", "🚏", "👤", "👥", "🌵", "🍰", "📆", "📲", "🐫", "📷", "♋", "🍬", "🔠", "♑", "🚗", "📇", "🎠", "🐱", "🐈", "💿", "💹", "📉", "📈", "🏁", "🍒", "🌸", "🌰", "🐔", "🚸", "🍫", "🎄", "⛪", "🎦", "🎪", "🌇", "🌆", "🆑", "👏", "🎬", "📋", "🕐", "🕙", "🕥", "🕚", "🕦", "🕛", "🕧", "🕜", "🕑", "🕝", "🕒", "🕞", "🕓", "🕟", "🕔", "🕠", "🕕", "🕡", "🕖", "🕢", "🕗", "🕣", "🕘", "🕤", "📕", "🔐", "🌂", "☁️", "♣️", "🇨🇳", "🍸", "☕", "😰", "💥", "💻", "🎊", "😖", "😕", "㊗️", "🚧", "👷", "🏪", "🍪", "🆒", "👮", "©️", "🌽", "👫", "💑", "💏", "🐮", "🐄", "💳", "🐊", "🎌", "👑", "😢", "😿", "🔮", "💘", "➰", "💱", "🍛", "🍮", "🛃", "🌀", "💃", "👯", "🍡", "🎯", "💨", "📅", "🇩🇪", "🌳", "🏬", "💠", "♦️", "😞", "😥", "💫", "😵", "🚯", "🐶", "🐕", "💵", "🎎", "🐬", "🚪", "🍩", "🐉", "🐲", "👗", "🐪", "💧", "📀", "📧", "👂", "🌾", "🌍", "🌎", "🌏", "🥚", "🍆", "✴️", "✳️", "🔌", "🐘", "✉️", "🔚", "✉️", "🇪🇸", "💶", "🏰", "🏤", "🌲", "❗", "😑", "👓", "👀", "👊", "🏭", "🍂", "👪", "⏩", "📠", "😨", "🐾", "🎡", "📁", "🔥", "🚒", "🎆", "🌓", "🌛", "🐟", "🍥", "🎣", "✊", "🎏", "🔦", "💾", "🎴", "😳", "🌁", "🏈", "🍴", "⛲", "🍀", "🇫🇷", "🆓", "🍤", "🍟", "🐸", "😦", "🖕", "⛽", "🌕", "🌝", "🎲", "🇬🇧", "💎", "♊", "👻", "🎁", "💝", "👧", "🌐", "🐐", "⛳", "🍇", "🍏", "📗", "💚", "❕", "❔", "😬", "😁", "😀", "💂‍♂️", "🎸", "🔫", "💇", "🍔", "🔨", "🐹", "✋", "👜", "💩", "🐥", "🐣", "🎧", "🙉", "❤️", "💟", "😍", "😻", "💓", "💗", "♥️", "✔️", "➗", "💲", "❗", "➖", "✖️", "➕", "🚁", "🌿", "🌺", "🔆", "👠", "🔪", "🍯", "🐝", "🐴", "🏇", "🏥", "🏨", "♨️", "⌛", "⏳", "🏠", "🏡", "😯", "🍨", "🍦", "🆔", "🉐", "👿", "📥", "📨", "💁", "ℹ️", "😇", "⁉️", "📱", "🇮🇹", "🏮", "🎃", "🗾", "🏯", "👺", "👹", "👖", "😂", "😹", "🇯🇵", "🔑", "👘", "💋", "😗", "😽", "😚", "😘", "😙", "🐨", "🈁", "🇰🇷", "🔵", "🔷", "🔶", "🌗", "🌜", "😆", "🍃", "📒", "🛅", "↔️", "↩️", "🍋", "♌", "🐆", "♎", "🚈", "🔗", "👄", "💄", "🔒", "🔏", "🍭", "➿", "📢", "🏩", "💌", "🔅", "Ⓜ️", "🔍", "🔎", "🀄", "📫", "📪", "📬", "📭", "👨", "👲", "👳‍♂️", "👞", "🍁", "😷", "💆", "🍖", "📣", "🍈", "📝", "🚹", "🤘", "🚇", "🎤", "🔬", "🌌", "🚐", "💽", "📴", "💸", "💰", "🐒", "🐵", "🚝", "🌔", "🎓", "🗻", "🚵", "🚠", "🚞", "🐭", "🐁", "🎥", "🗿", "💪", "🍄", "🎹", "🎵", "🎼", "🔇", "💅", "📛", "👔", "❎", "😐", "🆕", "🌑", "🌚", "📰", "🆖", "🔕", "🚳", "⛔", "🚫", "🙅", "📵", "😶", "🚷", "🚭", "🚱", "👃", "📓", "📔", "🎶", "🔩", "⭕", "🅾️", "🌊", "🐙", "🍢", "🏢", "🆗", "👌", "🙆‍♀️", "👴", "👵", "🔛", "🚘", "🚍", "🚔", "🚖", "📂", "👐", "😮", "⛎", "📙", "📤", "🐂", "📄", "📃", "📟", "🌴", "🐼", "📎", "🅿️", "〽️", "⛅", "🛂", "🐾", "🍑", "🍐", "📝", "✏️", "🐧", "😔", "🎭", "😣", "☎️", "🐷", "🐽", "🐖", "💊", "🍍", "♓", "🍕", "👇", "👈", "👉", "☝️", "👆", "🚓", "🐩", "💩", "🏣", "📯", "📮", "🚰", "👝", "🍗", "💷", "😾", "🙏", "👸", "👊", "💜", "👛", "📌", "🚮", "❓", "🐰", "🐇", "🐎", "📻", "🔘", "😡", "🚃", "🌈", "✋", "🙌", "🙋", "🐏", "🍜", "🐀", "♻️", "🚗", "🔴", "®️", "☺️", "😌", "🔁", "🔂", "🚻", "💞", "⏪", "🎀", "🍚", "🍙", "🍘", "🎑", "💍", "🚀", "🎢", "🐓", "🌹", "🚨", "📍", "🚣", "🇷🇺", "🏉", "🏃", "🏃", "🎽", "🈂️", "♐", "⛵", "🍶", "👡", "🎅", "📡", "😆", "🎷", "🏫", "🎒", "✂️", "♏", "😱", "🙀", "📜", "💺", "㊙️", "🙈", "🌱", "🍧", "🐑", "🐚", "🚢", "👕", "💩", "👞", "🚿", "📶", "🔯", "🎿", "💀", "😴", "😪", "🎰", "🔹", "🔸", "🔺", "🔻", "😄", "😸", "😃", "😺", "😈", "😏", "😼", "🚬", "🐌", "🐍", "🏂", "❄️", "⛄", "😭", "⚽", "🔜", "🆘", "🔉", "👾", "♠️", "🍝", "🎇", "✨", "💖", "🙊", "🔈", "💬", "🚤", "⭐", "🌟", "🌠", "🚉", "🗽", "🚂", "🍲", "📏", "🍓", "😛", "😝", "😜", "🌞", "🌻", "😎", "☀️", "🌅", "🌄", "🏄", "🍣", "🚟", "😓", "💦", "😅", "🍠", "🏊", "🔣", "💉", "🎉", "🎋", "🍊", "♉", "🚕", "🍵", "☎️", "📞", "🔭", "🎾", "⛺", "💭", "👎", "👍", "🎫", "🐯", "🐅", "😫", "™️", "🚽", "🗼", "🍅", "👅", "🔝", "🎩", "🚜", "🚥", "🚋", "🚆", "🚊", "🚩", "📐", "🔱", "😤", "🚎", "🏆", "🍹", "🐠", "🚚", "🎺", "👕", "🌷", "🐢", "📺", "🔀", "💕", "👬", "👭", "🈹", "🈴", "🈺", "🈯", "🈷️", "🈶", "🈵", "🈚", "🈸", "🈲", "🈳", "🇬🇧", "☔", "😒", "🔞", "🔓", "🆙", "🇺🇸", "✌️", "🚦", "📼", "📳", "📹", "🎮", "🎻", "♍", "🌋", "🆚", "🚶", "🌘", "🌖", "⚠️", "⌚", "🐃", "🍉", "👋", "〰️", "🌒", "🌔", "🚾", "😩", "💒", "🐳", "🐋", "♿", "✅", "⚪", "💮", "🔳", "🎐", "🍷", "😉", "🐺", "👩", "👚", "👒", "🚺", "😟", "🔧", "❌", "💛", "💴", "😋", "⚡", "💤" }; });
        /// <summary>
        /// Held for every write to the collection and also handed to the binding engine, which
        /// takes it when it reads, so the two threads never touch the collection at the same time.
        /// </summary>
        readonly object lockObject = new object();
        readonly ObservableCollection<SymbolEmojiViewModel> emojiModelCollection = new ObservableCollection<SymbolEmojiViewModel>();

        public EmojisWindow()
        {
            InitializeComponent();

            WindowHelper.ApplyStyle(this);

            // Must run before the task starts adding; without this registration, change
            // notifications raised from a non-UI thread can make the binding engine throw.
            BindingOperations.EnableCollectionSynchronization(emojiModelCollection, lockObject);

            // The task is discarded, so the constructor returns at once and the window shows while
            // it fills; an exception inside the task is not observed here.
            _ = Task.Run(() =>
            {
                foreach (var emoji in emojis.Value)
                {
                    // The lock is taken per item rather than around the whole loop, so binding
                    // reads can slip in between additions instead of waiting for every entry.
                    lock (lockObject)
                        emojiModelCollection.Add(SymbolEmojiViewModel.Obtain(emoji));
                }
            });
        }

        private void Window_Activated(object sender, EventArgs args)
        {
        }

        private void ButtonEmoji_Click(object sender, RoutedEventArgs args)
        {
            // Acts only when the button's Tag holds a SymbolEmojiViewModel, as the item template
            // is expected to set; a null Tag or one of another type raises nothing.
            if ((sender as Button).Tag is SymbolEmojiViewModel emojiModel)
            {
                // The null-conditional call means a click with no subscriber does nothing.
                ChooseEmoji?.Invoke(emojiModel);
            }
        }
    }
}
