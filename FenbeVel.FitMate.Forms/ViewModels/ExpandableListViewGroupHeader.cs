/*
 * Header of a collapsible list group: it holds the group's name, expanded state and index, and
 * picks an icon glyph from the expanded state.
 */
namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ExpandableListViewGroupHeader : ABaseViewModel
    {
        private bool expanded;
        private string name;

        /// <summary>
        /// Also raises IconString, which is derived from this flag.
        /// </summary>
        public bool Expanded
        {
            get { return expanded; }
            set
            {
                if (expanded != value)
                {
                    expanded = value;
                    OnPropertyChanged(nameof(Expanded));
                    OnPropertyChanged(nameof(IconString));
                }
            }
        }

        public string IconString
        {
            get
            {
                if (!Expanded)
                    return "\uE808";
                else
                    return "\uE811";
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public int Index { get; set; }

        /// <summary>
        /// Two headers are equal when their names match. Expanded and Index are ignored, so
        /// toggling a header does not change equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var key = obj as ExpandableListViewGroupHeader;
            if (key == null)
            {
                return false;
            }
            return key.Name == Name;
        }

        /// <summary>
        /// Uses Name only, to match Equals. Because ?? binds more loosely than +, a null Name gives
        /// 0, and any other name gives 391 plus the name's hash, wrapping on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + Name?.GetHashCode() ?? 0;
                return hash;
            }
        }
    }
}
