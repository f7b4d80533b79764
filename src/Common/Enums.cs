/*
 * Enumerations shared across the code for preview modes, layout styles, sorting, actions, drive
 * kinds, languages and anchor positions. Members take implicit values counting up from 0 in
 * declaration order, so moving a member changes its number.
 */
namespace AlvoLio.Common
{
    /// <summary>
    /// Preview -> 
    /// </summary>
    public enum PreviewType
    {
        NONE,
        NOTES,
        TODAY,
        ATTACHMENTS,
        TRASH,
        FOLDER,
        SEARCH
    }

    /// <summary>
    /// 窗口布局样式
    /// </summary>
    public enum WindowLayoutStyle
    {
        LIST,//列表
        GRID,//网格
        MENU//扩展菜单
    }

    /// <summary>
    /// 项目布局样式
    /// </summary>
    public enum ItemLayoutStyle
    {
        LIST,//列表
        GRID,//网格
        TIMELINE,//时间线
        TIMELINE_LIST,//时间线 + 列表
        ATTACHMENTS//附件
    }

    /// <summary>
    /// NoteAccessor.BuildOrder maps CREATION to creationDate and every other member to
    /// modificationDate. Because CREATION is first, it is also the value of an unset field.
    /// </summary>
    public enum SortType
    {
        CREATION,
        MODIFICATION,
    }

    /// <summary>
    /// BuildOrder gives ASC only for ASCENDING; NoteAccessor starts from DESCENDING.
    /// </summary>
    public enum SortOrder
    {
        ASCENDING,
        DESCENDING,
    }

    public enum ActionType
    {
        CREATE,
        EDIT,//编辑
    }
    
    public enum DriveType
    {
        GOOGLE_DRIVE,
        DROPBOX,
        ONEDRIVE,
        WEBDAV
    }

    /// <summary>
    /// 语言
    /// </summary>
    public enum LanguageName
    {
        DEUTSCH,
        ENGLISH,
        ESPAÑOL,
        日本語,
        中文
    }

    public enum AnchorLocation
    {
        LEFT_TO_LEFT_TOP_TO_TOP,
        LEFT_TO_LEFT_TOP_TO_BOTTOM,
        LEFT_TO_LEFT_BOTTOM_TO_TOP,
        LEFT_TO_LEFT_BOTTOM_TO_BOTTOM,

        LEFT_TO_RIGHT_TOP_TO_TOP,
        LEFT_TO_RIGHT_TOP_TO_BOTTOM,
        LEFT_TO_RIGHT_BOTTOM_TO_TOP,
        LEFT_TO_RIGHT_BOTTOM_TO_BOTTOM,

        RIGHT_TO_LEFT_TOP_TO_TOP,
        RIGHT_TO_LEFT_TOP_TO_BOTTOM,
        RIGHT_TO_RIGHT_TOP_TO_BOTTOM,
        RIGHT_TO_RIGHT_BOTTOM_TO_TOP,

        CENTER_TO_BOTTOM
    }
}
