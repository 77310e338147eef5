/*
 * Represents an expandable group of invoice records under a name. Setting IsExpanded stores the
 * flag and then announces GroupImage, so bound views swap between the plus and minus icons.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using PelraNor.ViewModels;
using PelraNor.Helpers;

namespace PelraNor.Models
{
    public class InvoicesGroup : BindabbleBase
    {
        public string? GroupName { get; set; }
        public List<Record>? Invoices { get; set; }
        /// <summary>
        /// Computed from IsExpanded on each read, so it relies on the setter to announce its
        /// change.
        /// </summary>
        public ImageSource GroupImage => IsExpanded ? ImagesCache.MinusForListsImage : ImagesCache.PlusForListsImage;

        private bool _isExpanded = false;

        public bool IsExpanded
        {
            get
            {
                return _isExpanded; 
            }

            set
            {
                SetProperty(ref _isExpanded, value);
                OnPropertyChanged(nameof(GroupImage));
            }
        }
    }
}
