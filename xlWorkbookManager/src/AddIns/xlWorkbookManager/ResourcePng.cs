/*
 * Hands out Bitmap objects for the workbook manager's toolbar and drag-and-drop images. Each
 * getter builds a new Bitmap from one of the shared DPIImages images on its first call, keeps it
 * in a private field and returns that same object afterwards. The cache belongs to each
 * ResourcePng instance, so two instances hold separate bitmaps. The class itself never disposes
 * the bitmaps it creates.
 */
namespace ObroVik.AddIns.xlWorkbookManager {
    class ResourcePng
    {
        /// <summary>
        /// Stays null until the first read of ArrowForDragAndDrop; every other field here follows
        /// the same pattern.
        /// </summary>
        private System.Drawing.Bitmap arrowForDragAndDrop;
        internal System.Drawing.Bitmap ArrowForDragAndDrop
        {
            get
            {
                // The null test is the only guard, so a bitmap is created once for each instance
                // and then reused.
                if (this.arrowForDragAndDrop == null)
                {
                    // Builds a separate Bitmap from the shared arrow image, so changes to the
                    // returned bitmap do not reach the shared image.
                    this.arrowForDragAndDrop = new System.Drawing.Bitmap(ObroVik.AddIns.Common.DPIImages.arrow_right);
                }
                return this.arrowForDragAndDrop;
            }
        }

        private System.Drawing.Bitmap newImage;
        internal System.Drawing.Bitmap NewImage
        {
            get
            {
                if (this.newImage == null)
                {
                    this.newImage = new System.Drawing.Bitmap(ObroVik.AddIns.Common.DPIImages.wm_new);
                }
                return this.newImage;
            }
        }

        private System.Drawing.Bitmap openImage;
        internal System.Drawing.Bitmap OpenImage
        {
            get
            {
                if (this.openImage == null)
                {
                    this.openImage = new System.Drawing.Bitmap(ObroVik.AddIns.Common.DPIImages.wm_open);
                }
                return this.openImage;
            }
        }

        private System.Drawing.Bitmap saveImage;
        internal System.Drawing.Bitmap SaveImage
        {
            get
            {
                if (this.saveImage == null)
                {
                    this.saveImage = new System.Drawing.Bitmap(ObroVik.AddIns.Common.DPIImages.wm_save);
                }
                return this.saveImage;
            }
        }

        private System.Drawing.Bitmap saveAsImage;
        internal System.Drawing.Bitmap SaveAsImage
        {
            get
            {
                if (this.saveAsImage == null)
                {
                    this.saveAsImage = new System.Drawing.Bitmap(ObroVik.AddIns.Common.DPIImages.wm_saveas);
                }
                return this.saveAsImage;
            }
        }

        private System.Drawing.Bitmap deleteImage;
        internal System.Drawing.Bitmap DeleteImage
        {
            get
            {
                if (this.deleteImage == null)
                {
                    this.deleteImage = new System.Drawing.Bitmap(ObroVik.AddIns.Common.DPIImages.wm_delete);
                }
                return this.deleteImage;
            }
        }

        private System.Drawing.Bitmap editImage;
        /// <summary>
        /// EditImage is built from the shared rename image.
        /// </summary>
        internal System.Drawing.Bitmap EditImage
        {
            get
            {
                if (this.editImage == null)
                {
                    this.editImage = new System.Drawing.Bitmap(ObroVik.AddIns.Common.DPIImages.wm_rename);
                }
                return this.editImage;
            }
        }

        private System.Drawing.Bitmap sortZaImage;
        /// <summary>
        /// SortZaImage and SortAzImage come from two separate shared images, one for each sort
        /// direction.
        /// </summary>
        internal System.Drawing.Bitmap SortZaImage
        {
            get
            {
                if (this.sortZaImage == null)
                {
                    this.sortZaImage = new System.Drawing.Bitmap(ObroVik.AddIns.Common.DPIImages.wm_sortza);
                }
                return this.sortZaImage;
            }
        }

        private System.Drawing.Bitmap sortAzImage;
        internal System.Drawing.Bitmap SortAzImage
        {
            get
            {
                if (this.sortAzImage == null)
                {
                    this.sortAzImage = new System.Drawing.Bitmap(ObroVik.AddIns.Common.DPIImages.wm_sortaz);
                }
                return this.sortAzImage;
            }
        }

        private System.Drawing.Bitmap searchImage;
        /// <summary>
        /// SearchImage comes from the shared search image.
        /// </summary>
        internal System.Drawing.Bitmap SearchImage
        {
            get
            {
                if (this.searchImage == null)
                {
                    this.searchImage = new System.Drawing.Bitmap(ObroVik.AddIns.Common.DPIImages.wm_search);
                }
                return this.searchImage;
            }
        }
    }
}
