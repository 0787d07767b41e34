using Gtk;
using Warehouse.Component;

namespace Warehouse.Widgets
{
    /// <summary>
    /// The button of an empty cell of a <see cref="GridLayout{T,TEnt}"/>, for a new entity of type
    /// T. It shows an entity image at bottom left and an action image at bottom right.
    /// </summary>
    public class BlankEntity<T> : ButtonEntity<T> where T : EntityBase<T>, new()
    {
        private readonly Alignment entityImage = new Alignment(0, 1, 0, 0);
        private readonly Alignment actionImage = new Alignment(1, 1, 0, 0);

        public BlankEntity() : base(new T())
        {
            var box = new HBox(true, 0) { entityImage, actionImage };
            box.ShowAll();
            Add(box);
        }

        public override void SetEntityImage(Image img)
        {
            entityImage.ReplaceChild(img);
        }

        public override void SetActionImage(Image img)
        {
            actionImage.ReplaceChild(img);
        }
    }
}
