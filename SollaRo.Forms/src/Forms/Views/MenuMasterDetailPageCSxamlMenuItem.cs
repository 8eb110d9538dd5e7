/*
 * Holds the data for one menu entry: a section's id, type and title, plus the page type to open.
 * The page type defaults to MenuMasterDetailPageCSxamlDetail unless a type is passed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using SollaRo.Forms.Models;

namespace SollaRo.Forms.Views
{
    public class MenuMasterDetailPageCSxamlMenuItem
    {
        string _iconURL;

        public MenuMasterDetailPageCSxamlMenuItem()
        {
            TargetType = typeof(MenuMasterDetailPageCSxamlDetail);
        }

        public MenuMasterDetailPageCSxamlMenuItem(Type type)
        {
            TargetType = type;
        }

        public int Id { get; set; }
        public string Title { get; set; }
        public string IconURL
        {
            get
            {
                // Only the raw URL is stored; each read returns the path that App.FileHelper gives
                // for it under "Icons", not the stored value.
                return App.FileHelper.GetPathForDownloadedImageFromUrl(_iconURL, new List<string>() { "Icons" }, null, true);
            }
            set { _iconURL = value; }
        }
        public Type TargetType { get; set; }
        public Guid SectionId { get; set; }
        public string SectionType { get; set; }
    }
}
