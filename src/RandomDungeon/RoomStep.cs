/*
 * Stamps rectangular rooms, queued with AddRoom or AddRooms, onto the height map. Run first draws
 * a one-tile wall ring around each room that has wall_height, then fills every room rectangle.
 * Because of that order, room interiors override the rings of adjacent rooms, and later rooms
 * override earlier ones.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace RandomDungeon
{
    public class RoomStep : IRandomDungeonStep
    {
        public struct Room
        {
            public RectInt rect;
            public int height;
            public System.Nullable<int> wall_height;
        }
        List<Room> rooms;

        /// <summary>
        /// locates point(r, c) as the left up point, height, width(dr, dc)
        /// </summary>
        public void AddRoom(int r, int c, int dr, int dc, int height, System.Nullable<int> wall_height = null)
        {
            if (rooms == null) rooms = new List<Room>();
            rooms.Add(new Room
            {
                rect = new RectInt(r, c, dr, dc),
                height = height,
                wall_height = wall_height,
            });
        }
        public void AddRooms(List<Room> rooms)
        {
            // With no list yet, the caller's list object itself is kept, so later AddRoom calls
            // append to it.
            if (this.rooms == null) this.rooms = rooms;
            else this.rooms.AddRange(rooms);
        }
        public void Run(ref FieldDataMeta data)
        {
            if (rooms == null) return;

            foreach (var room in rooms)
            {
                if (room.wall_height != null)
                {
                    var height = (int)room.wall_height;
                    // The four strips are the rows above and below, each height + 2 columns wide
                    // so they include the corners, and the columns to the left and right.
                    data.EachTile(room.rect.x - 1, room.rect.y - 1, 1, room.rect.height + 2, (f, r, c) => EditHeight(f, r, c, height, MetaType.Wall));
                    data.EachTile(room.rect.x + room.rect.width, room.rect.y - 1, 1, room.rect.height + 2, (f, r, c) => EditHeight(f, r, c, height, MetaType.Wall));
                    data.EachTile(room.rect.x, room.rect.y - 1, room.rect.width, 1, (f, r, c) => EditHeight(f, r, c, height, MetaType.Wall));
                    data.EachTile(room.rect.x, room.rect.y + room.rect.height, room.rect.width, 1, (f, r, c) => EditHeight(f, r, c, height, MetaType.Wall));
                }
            }

            foreach (var room in rooms)
            {
                data.EachTile(
                    room.rect.x,
                    room.rect.y,
                    room.rect.width,
                    room.rect.height,
                    (f, r, c) => EditHeight(f, r, c, room.height, r == room.rect.x || r == room.rect.x + room.rect.width - 1 || c == room.rect.y || c == room.rect.y + room.rect.height - 1 ? MetaType.Wall : MetaType.Room));
            }
        }

        private void EditHeight(FieldDataMeta f, int r, int c, int height, MetaType type)
        {
            var i = f.Index(r, c);
            f.heights[i] = height;
            f.types[i] = type;
        }
    }
}
