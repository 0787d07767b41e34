/*
 * Keeps an editable gallery of images for an entity of type T: one main image with its description
 * and four side slots. It is backed by a thumbnail list and a parallel list of full images that is
 * filled lazily. Adding, deleting, making an image primary and selecting one only change these
 * in-memory lists and record data indices in changed and deleted. The visible index used by the UI
 * skips deleted entries, and convertToDataIndex maps it back to a data index. A subclass loads the
 * images through SetImages, and Save later commits the edits through the abstract storage members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Warehouse.Presentation;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Widgets;
using Warehouse.Business.Entities;
using Warehouse.AdvancedOperations.Editors;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Widgets.Dialogs;

/// <summary>
/// T must be both persistable and identifiable, because Save reads entity.Id and may commit the
/// entity itself before linking images to it.
/// </summary>
abstract class EntityImagesWidget<T> : Gtk.EventBox where T : IPersistableEntity<T>, IIdentifiableEntity
{
    [Widget] Gtk.Alignment algRoot;
    [Widget] Gtk.Alignment algMainImage;
    [Widget] Gtk.Alignment algImage1, algImage2, algImage3, algImage4;
    [Widget] Gtk.Button btnMakePrimary, btnDelete;
    [Widget] Gtk.Label lblPrimary;
    [Widget] Gtk.VBox vboDescription;
    [Widget] Gtk.Label lblDescription;
    [Widget] Gtk.TextView txvDescription;

    /// <summary>
    /// Thumbnail entries, indexed by data index; deleted entries stay in the list until Save
    /// removes them.
    /// </summary>
    List<IEntityImage> data;
    /// <summary>
    /// Full-size images at the same data indices as data; a null slot means the image has not been
    /// loaded or created yet.
    /// </summary>
    readonly List<IEntityImage> images = new List<IEntityImage>();
    /// <summary>
    /// Data indices, not visible indices, whose thumbnail or description must be committed on Save.
    /// </summary>
    readonly HashSet<int> changed = new HashSet<int>();
    readonly HashSet<int> deleted = new HashSet<int>();
    /// <summary>
    /// Both are visible indices, counted over the list without deleted entries.
    /// </summary>
    int currentIndex, primaryIndex;
    EventHandler<ImageSelectedArgs> ImageSelectedEvent;

    protected EntityImagesWidget()
    {
        // Loading the glade file binds the [Widget] fields, so it must run before algRoot or any
        // other widget is used.
        ComponentHelper.LoadLocalGlade(this, DataHelper.ProductName, "conwidget.glade");
        this.Add(algRoot);
        btnMakePrimary.Label = Translator.GetString("Make primary");
        lblPrimary.SetText(Translator.GetString("Primary image"));
        btnDelete.SetChildImage(FormHelper.LoadImage("delete16x16.png"));
        lblDescription.SetText(Translator.GetString("Description"));
        btnMakePrimary.Clicked += (o, ea) =>
        {
            // Only the in-memory index moves; Save passes it to UpdatePrimaryBaseImage.
            // redraw(true) first keeps any description typed into the text view.
            primaryIndex = currentIndex;
            redraw(true);
        };
        btnDelete.Clicked += (o, ea) =>
        {
            // Walks the data list counting only undeleted entries until it reaches the visible
            // currentIndex. For example, with deleted {0} and currentIndex 1, data index 0 is
            // skipped, 1 is shown position 0, and 2 is marked deleted.
            int shown = 0;
            for(int i = 0;i < data.Count;i++)
            {
                if(deleted.Contains(i))
                    continue;
                if(currentIndex == shown)
                {
                    deleted.Add(i);
                    break;
                }
                shown++;
            }
            // Keeps the primary image the same when an earlier image disappears; it falls back to
            // 0 when it would point past the remaining images.
            if(currentIndex < primaryIndex)
                primaryIndex--;
            if(data.Count - deleted.Count <= primaryIndex)
                primaryIndex = 0;
            int del = currentIndex;
            currentIndex = Math.Max(0, currentIndex - 1);
            redraw(false);
            // Subscribers hear about a deletion only when the first visible image was removed, and
            // the args carry no thumbnail.
            if(del != 0)
                return;
            ImageSelectedEvent?.Invoke(this, new ImageSelectedArgs(null, 0));
        };
    }

    public void AddImageSelected(EventHandler<ImageSelectedArgs> evt)
    {
        // Lock-free subscribe: the delegate is combined and swapped in with CompareExchange, and
        // the loop retries if another thread replaced the handler between the read and the swap.
        EventHandler<ImageSelectedArgs> meth = ImageSelectedEvent;
        EventHandler<ImageSelectedArgs> comparand;
        do
        {
            comparand = meth;
            EventHandler<ImageSelectedArgs> value = (EventHandler<ImageSelectedArgs>)Delegate.Combine(comparand, evt);
            meth = System.Threading.Interlocked.CompareExchange(ref ImageSelectedEvent, value, comparand);
        } while(meth != comparand);
    }

    public void RemoveImageSelected(EventHandler<ImageSelectedArgs> evt)
    {
        EventHandler<ImageSelectedArgs> meth = ImageSelectedEvent;
        EventHandler<ImageSelectedArgs> comparand;
        do
        {
            comparand = meth;
            EventHandler<ImageSelectedArgs> value = (EventHandler<ImageSelectedArgs>)Delegate.Remove(comparand, evt);
            meth = System.Threading.Interlocked.CompareExchange(ref ImageSelectedEvent, value, comparand);
        } while(meth != comparand);
    }

    public int GetSelectedIndex()
    {
        return currentIndex;
    }

    public void SetSelectedIndex(int index)
    {
        // The index is clamped to 0..count-1; with no images, count-1 is -1, so it ends at 0.
        currentIndex = index;
        List<IEntityImage> inprogress = GetImageList();
        if(currentIndex > inprogress.Count - 1)
            currentIndex = inprogress.Count - 1;
        if(currentIndex < 0)
            currentIndex = 0;
        redraw(false);
    }

    protected void SetImages(List<IEntityImage> data)
    {
        // The caller's list is kept by reference, so the additions and removals made later also
        // change that list; images gets a null slot per entry for lazy loading.
        this.data = data;
        images.Clear();
        for(int i = 0;i < data.Count;i++)
            images.Add(null);
        currentIndex = 0;
        primaryIndex = 0;
        redraw(false);
    }

    /// <summary>
    /// Rebuilds every slot from GetImageList. When saveCurrentMain is true, the text in the
    /// description box is first stored on the current image and that image's data index is marked
    /// changed.
    /// </summary>
    void redraw(bool saveCurrentMain)
    {
        var inprogress = GetImageList();
        algMainImage.DestroyChild();
        if(inprogress.Count > currentIndex)
        {
            var dataImage = inprogress[currentIndex];
            if(saveCurrentMain && dataImage.Description != txvDescription.Buffer.Text)
            {
                dataImage.Description = txvDescription.Buffer.Text;
                changed.Add(convertToDataIndex(currentIndex));
            }
            var wMainImage = new ImageButtonWidget(dataImage.Data, currentIndex, currentIndex == primaryIndex);
            wMainImage.ImageSelected += onMainImageSelected;
            wMainImage.ImageAdded += OnImageAdded;
            algMainImage.Add(wMainImage);
            lblPrimary.Visible = currentIndex == primaryIndex;
            btnMakePrimary.Visible = currentIndex != primaryIndex;
            btnDelete.Visible = true;
            vboDescription.Visible = true;
            txvDescription.Buffer.Text = dataImage.Description ?? string.Empty;
        }
        else
        {
            // When currentIndex is past the last image, the main slot offers an empty widget for
            // adding an image instead of showing one.
            var el = new ImageButtonEmptyWidget(currentIndex, () => Addin.LastChooseItemImageFolder, o => Addin.LastChooseItemImageFolder = o);
            el.ImageAdded += OnImageAdded;
            algMainImage.Add(el);
            lblPrimary.Visible = false;
            btnMakePrimary.Visible = false;
            btnDelete.Visible = false;
            vboDescription.Visible = false;
        }

        // Side slot k shows visible image k, unless k is the current image, in which case it shows
        // image 0. With currentIndex 2, the slots show 1, 0, 3 and 4.
        int img1Index = currentIndex != 1 ? 1 : 0;
        algImage1.DestroyChild();
        if(inprogress.Count > img1Index)
        {
            var wImage1 = new ImageButtonWidget(inprogress[img1Index].Data, img1Index, img1Index == primaryIndex);
            wImage1.ImageSelected += onSideImageSelected;
            wImage1.ImageAdded += OnImageAdded;
            algImage1.Add(wImage1);
        }
        else
        {
            var el = new ImageButtonEmptyWidget(img1Index, () => Addin.LastChooseItemImageFolder, o => Addin.LastChooseItemImageFolder = o);
            el.ImageAdded += OnImageAdded;
            // Only the empty slot equal to the current count is sensitive, so new images can be
            // added only at the next free position.
            el.Sensitive = inprogress.Count == 1;
            algImage1.Add(el);
        }

        int img2Index = currentIndex != 2 ? 2 : 0;
        algImage2.DestroyChild();
        if(inprogress.Count > img2Index)
        {
            var wImage2 = new ImageButtonWidget(inprogress[img2Index].Data, img2Index, img2Index == primaryIndex);
            wImage2.ImageSelected += onSideImageSelected;
            wImage2.ImageAdded += OnImageAdded;
            algImage2.Add(wImage2);
        }
        else
        {
            var el = new ImageButtonEmptyWidget(img2Index, () => Addin.LastChooseItemImageFolder, o => Addin.LastChooseItemImageFolder = o);
            el.ImageAdded += OnImageAdded;
            el.Sensitive = inprogress.Count == 2;
            algImage2.Add(el);
        }

        int img3Index = currentIndex != 3 ? 3 : 0;
        algImage3.DestroyChild();
        if(inprogress.Count > img3Index)
        {
            var wImage3 = new ImageButtonWidget(inprogress[img3Index].Data, img3Index, img3Index == primaryIndex);
            wImage3.ImageSelected += onSideImageSelected;
            wImage3.ImageAdded += OnImageAdded;
            algImage3.Add(wImage3);
        }
        else
        {
            var el = new ImageButtonEmptyWidget(img3Index, () => Addin.LastChooseItemImageFolder, o => Addin.LastChooseItemImageFolder = o);
            el.ImageAdded += OnImageAdded;
            el.Sensitive = inprogress.Count == 3;
            algImage3.Add(el);
        }

        int img4Index = currentIndex != 4 ? 4 : 0;
        algImage4.DestroyChild();
        if(inprogress.Count > img4Index)
        {
            var wImage4 = new ImageButtonWidget(inprogress[img4Index].Data, img4Index, img4Index == primaryIndex);
            wImage4.ImageSelected += onSideImageSelected;
            wImage4.ImageAdded += OnImageAdded;
            algImage4.Add(wImage4);
        }
        else
        {
            var el = new ImageButtonEmptyWidget(img4Index, () => Addin.LastChooseItemImageFolder, o => Addin.LastChooseItemImageFolder = o);
            el.ImageAdded += OnImageAdded;
            el.Sensitive = inprogress.Count == 4;
            algImage4.Add(el);
        }
    }

    /// <summary>
    /// Returns a copy of data without deleted entries, removing them in descending order so earlier
    /// removals do not shift later ones; deleted {1,3} removes 3 and then 1.
    /// </summary>
    List<IEntityImage> GetImageList()
    {
        List<IEntityImage> result = data.ToList();
        foreach(int i in deleted.OrderByDescending(m => m))
        {
            result.RemoveAt(i);
        }
        return result;
    }

    void onMainImageSelected(object o, ImageSelectedArgs ea)
    {
        var index = convertToDataIndex(currentIndex);
        // Fetches and caches the full image on first view; if nothing can be loaded, the viewer
        // does not open.
        IEntityImage imageData = images[index] ?? GetOrLoadThumbnail(index) as IEntityImage;
        images[index] = imageData;
        if(imageData == null)
            return;
        using(var view = new ImageViewer(imageData.Data, txvDescription.Buffer.Text))
        {
            view.Run();
        }
    }

    void onSideImageSelected(object o, ImageSelectedArgs ea)
    {
        var index = convertToDataIndex(currentIndex);
        var imageData = data[index];
        // Stores the current description before switching, because the redraw that follows passes
        // false and would otherwise overwrite the text box.
        if(imageData.Description != txvDescription.Buffer.Text)
        {
            imageData.Description = txvDescription.Buffer.Text;
            changed.Add(index);
        }
        this.currentIndex = ea.ImageIndex;
        redraw(false);
    }

    internal void OnImageAdded(object o, ImageSelectedArgs ea)
    {
        Gtk.Image img;
        try
        {
            // An unreadable file or a null pixbuf both end in the same error dialog, and no list
            // is touched.
            img = CairoExtensions.LoadGtkImage(ea.FilePath);
            if(img.Pixbuf == null)
                throw new NullReferenceException("File not found: " + ea.FilePath);
        }
        catch(Exception ex)
        {
            MessageError.ShowDialog(string.Format(Translator.GetString("The file '{0}' is not a image file or it is corrupted!"), ea.FilePath), ErrorSeverity.Error, ex);
            return;
        }

        // Maps the visible ea.ImageIndex to a data index while skipping deleted entries, and
        // appends null slots to both lists when the walk passes the end. With 2 images and none
        // deleted, index 2 appends one slot, and the final decrement gives data index 2.
        int index = 0;
        int dataIndex = 0;
        while(index <= ea.ImageIndex)
        {
            if(!deleted.Contains(dataIndex))
            {
                if(dataIndex >= data.Count)
                {
                    data.Add(null);
                    images.Add(null);
                }
                index++;
            }
            dataIndex++;
        }
        dataIndex--;
        // Reuses a cached or stored full image when one exists, so replacing an image updates the
        // same record rather than creating a new one.
        var image = images[dataIndex] ?? GetOrLoadThumbnail(dataIndex) ?? CreateImage();
        image.Position = dataIndex;
        image.LoadFromImage(img, false, ea.FilePath);
        images[dataIndex] = image;

        // The thumbnail is loaded from the same picture with the thumbnail flag set; a new entry
        // is marked IsThumbnail.
        var thumbnail = data[dataIndex];
        if(thumbnail == null)
        {
            thumbnail = CreateImage();
            thumbnail.IsThumbnail = true;
        }
        thumbnail.Position = dataIndex;
        thumbnail.LoadFromImage(img, true, ea.FilePath);
        data[dataIndex] = thumbnail;

        changed.Add(dataIndex);
        redraw(true);

        // Only a change to the first visible image notifies subscribers, passing along both the
        // new thumbnail and the full image.
        if(ea.ImageIndex != 0)
            return;
        ImageSelectedEvent?.Invoke(this, new ImageSelectedArgs(null, 0) { Thumbnail = thumbnail, FullImage = image });
    }

    /// <summary>
    /// Copies the pending description into the current entry first, so the description counts as an
    /// edit.
    /// </summary>
    public bool Validate()
    {
        int index = convertToDataIndex(currentIndex);
        if(data.Count > index)
        {
            var dataImage = data[index];
            if(dataImage.Description != txvDescription.Buffer.Text)
            {
                dataImage.Description = txvDescription.Buffer.Text;
                changed.Add(index);
            }
        }
        // && binds tighter than ||, so this is true when nothing was edited and the primary is
        // still 0, or when the subclass reports pending changes.
        return changed.Count == 0 && deleted.Count == 0 && primaryIndex == 0 || HasPendingChanges();
    }

    protected bool Save(T entity)
    {
        // Computed before the sets are cleared, so the return value reports whether this call had
        // anything to save.
        bool changes = changed.Count > 0 || deleted.Count > 0 || primaryIndex > 0;
        // A new entity (negative Id) is committed first so that its Id can be written into each
        // image's EntityId.
        if(entity.Id < 0)
            entity.CommitChanges();
        // Entries both changed and deleted are only deleted.
        HashSet<int> toSave = new HashSet<int>(changed);
        toSave.ExceptWith(deleted);
        foreach(int id in toSave)
        {
            data[id].EntityId = entity.Id;
            data[id].CommitChanges();
            // The full image is loaded if needed so that it gets the entity id and the thumbnail's
            // description before both are committed.
            if(images[id] == null)
                images[id] = GetOrLoadThumbnail(id);
            if(images[id] != null)
            {
                images[id].EntityId = entity.Id;
                images[id].Description = data[id].Description;
                images[id].CommitChanges();
            }
        }
        // Descending order keeps the lower indices valid while RemoveAt shrinks both lists;
        // records with Id <= 0 were never stored and are only dropped from the lists.
        foreach(int id in deleted.OrderByDescending(m => m))
        {
            IEntityImage entityImage = images[id] ?? GetOrLoadThumbnail(id);
            if(entityImage != null && entityImage.Id > 0)
                DeleteImage(entityImage.Id);
            images.RemoveAt(id);

            entityImage = data[id];
            if(entityImage != null && entityImage.Id > 0)
                DeleteImage(entityImage.Id);
            data.RemoveAt(id);
        }

        // The subclass is also called when primaryIndex is 0 but the first thumbnail's Position is
        // above 0, which can happen after earlier entries are deleted.
        if(primaryIndex > 0 || (data.Count > 0 && data[0] != null && data[0].Position > 0))
            UpdatePrimaryBaseImage(primaryIndex);
        deleted.Clear();
        changed.Clear();
        return changes;
    }

    /// <summary>
    /// Turns a visible index into a data index by skipping deleted entries; with entry 0 deleted,
    /// visible 0 gives 1 and visible 1 gives 2.
    /// </summary>
    int convertToDataIndex(int index)
    {
        int inprogressCount = 0;
        int dataIndex = 0;
        // If index exceeds the number of visible entries, the result lands at or beyond
        // data.Count, which is why Validate checks the count before indexing.
        while(inprogressCount < index)
        {
            if(!deleted.Contains(dataIndex))
                inprogressCount++;
            dataIndex++;
        }
        while(deleted.Contains(dataIndex))
            dataIndex++;
        return dataIndex;
    }

    /// <summary>
    /// The subclass supplies storage. Here GetOrLoadThumbnail is called with a data index to obtain
    /// the stored image that fills images, and DeleteImage receives record ids.
    /// </summary>
    protected abstract IEntityImage GetOrLoadThumbnail(int index, bool loadImageData = false);
    protected abstract IEntityImage CreateImage();
    protected abstract void DeleteImage(long entityID);
    protected abstract void UpdatePrimaryBaseImage(int index);
    protected abstract bool HasPendingChanges();
}
