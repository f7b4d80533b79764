/*
 * Declares a callback type that receives a single SymbolEmojiViewModel.
 */
using AlvoLio.Model;


namespace AlvoLio.Delegates
{
    public delegate void SymbolEmojiEventHandler(SymbolEmojiViewModel emojiModel);
}
