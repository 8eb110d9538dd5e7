/*
 * Named area on a map given by position and size, stored in SQLite under Id and loaded per map by
 * GetMapAreasForMapAsync or in FullEventContent; every field besides Id and the strings is
 * nullable.
 */
using System;
using SQLite;

namespace SollaRo
{
    public class MapArea
    {
        [PrimaryKey]

        public Guid Id { get; set; }

        public string Name { get; set; }
        public double? PosX { get; set; }
        public double? PosY { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public Guid? MapID { get; set; }
        public Guid? EventID { get; set; }
        public string LastUpdate { get; set; }
        public int? SortOrder { get; set; }
        public int? isActive { get; set; }
    }
}
