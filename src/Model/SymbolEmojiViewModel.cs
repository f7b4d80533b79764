/*
 * Wraps one symbol or emoji string for binding; Obtain rejects null but lets an empty string
 * through, and Content can be replaced later with a per-property notice.
 */
using System;
using AlvoLio.Base;
using AlvoLio.Entity;

namespace AlvoLio.Model
{
    /// <summary>
    /// 符号表情视图层。
    /// </summary>
    public class SymbolEmojiViewModel : BaseViewModel
    {
        private string content;

        private SymbolEmojiViewModel(string content)
        {
            Content = content;
        }

        public string Content
        {
            get => content;
            set
            {
                content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        /// <summary>
        /// Raises a change with an empty name, which listeners take to mean that every property
        /// changed.
        /// </summary>
        public void NotifyPropertyChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// 获取。
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static SymbolEmojiViewModel Obtain(string content)
        {
            if (content is null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            return new SymbolEmojiViewModel(content);
        }
    }
}
