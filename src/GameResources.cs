/*
 * Gives named static access to assets stored under Resources folders: top-level sprites, prefabs
 * under Prefabs and emoji sprites under category. Every property is expression-bodied, so each
 * read makes a new Resources.Load call instead of returning a stored reference. A read yields null
 * when no asset of the requested type exists at that path.
 */
using UnityEngine;
using UnityEngine.UI;

public static class GameResources
{
    public static Sprite _9Sliced => Resources.Load<Sprite>("9Sliced");
    public static Sprite _9SlicedHalf => Resources.Load<Sprite>("9SlicedHalf");
    public static Sprite Circle => Resources.Load<Sprite>("Circle");

    public static class Prefabs
    {
        /// <summary>
        /// Loading a prefab as a component type returns that component on the prefab asset itself,
        /// not on a scene object; a scene copy comes only from Instantiate.
        /// </summary>
        public static Image AddFriend => Resources.Load<Image>("Prefabs/AddFriend");
        public static Image AttachedImage => Resources.Load<Image>("Prefabs/AttachedImage");
        public static CategoryEmojiView CategoryEmojiView => Resources.Load<CategoryEmojiView>("Prefabs/CategoryEmojiView");
        public static Image Emojy => Resources.Load<Image>("Prefabs/Emojy");
        public static Image MembersGroup => Resources.Load<Image>("Prefabs/MembersGroup");
        public static MessageView Message => Resources.Load<MessageView>("Prefabs/Message");
        public static Image MessageBox => Resources.Load<Image>("Prefabs/MessageBox");
        public static Image MessagePhoto => Resources.Load<Image>("Prefabs/MessagePhoto");
        public static Image RequestFriend => Resources.Load<Image>("Prefabs/RequestFriend");
        public static Image SelectAddUsersInGroupView => Resources.Load<Image>("Prefabs/SelectAddUsersInGroupView");
        public static Image User => Resources.Load<Image>("Prefabs/User");
    }

    public static class category
    {
        /// <summary>
        /// Paths are relative to a Resources folder and omit the file extension.
        /// </summary>
        public static Sprite emoji_sprite1 => Resources.Load<Sprite>("category/emoji_sprite1");
        public static Sprite emoji_sprite2 => Resources.Load<Sprite>("category/emoji_sprite2");
        public static Sprite emoji_sprite3 => Resources.Load<Sprite>("category/emoji_sprite3");
        public static Sprite emoji_sprite4 => Resources.Load<Sprite>("category/emoji_sprite4");
        public static Sprite emoji_sprite5 => Resources.Load<Sprite>("category/emoji_sprite5");
        public static Sprite emoji_sprite6 => Resources.Load<Sprite>("category/emoji_sprite6");
        public static Sprite emoji_sprite7 => Resources.Load<Sprite>("category/emoji_sprite7");
        public static Sprite emoji_sprite8 => Resources.Load<Sprite>("category/emoji_sprite8");
    }
}
