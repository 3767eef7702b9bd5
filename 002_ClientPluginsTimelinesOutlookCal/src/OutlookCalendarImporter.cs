/*
 * Reads calendar items from Outlook through late-bound COM calls and turns them into plugin
 * Activity objects for a requested time range. GetEvents connects to Outlook and, if asked, loads
 * its categories as groups. It then walks each chosen calendar folder and gives every qualifying
 * item a group. Items are grouped either by their first category, falling back to the calendar's
 * own group, or by their subject. GetAllCalendarFolders and ReadFoldersRecursively walk the folder
 * tree to list the ids and slash-joined paths of folders whose DefaultItemType is 1. Every Outlook
 * call goes through CallMethod's reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Plugins;
using Activity = Finkit.ManicTime.Plugins.Activities.Activity;
using Group = Finkit.ManicTime.Plugins.Groups.Group;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// A list of groups with one designated default group, which is also kept in the list and is
    /// what GetGroup falls back to.
    /// </summary>
    public class OutlookGroups : List<Group>
    {
        /// <summary>
        /// Starts null, so GetGroup throws until SetDefaultGroup has been called.
        /// </summary>
        private Group _defaultGroup;

        public Group DefaultGroup
        {
            get { return _defaultGroup; }
        }

        /// <summary>
        /// Swaps the default in place: the previous default is taken out of the list and the new
        /// one appended. Other groups, such as the category groups, stay. This lets GetEvents
        /// switch the fallback group per calendar while keeping one shared list.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (Contains(_defaultGroup)) Remove(_defaultGroup);
            _defaultGroup = defaultGroup;
            Add(_defaultGroup);
        }

        /// <summary>
        /// Maps an Outlook category colour index (0 to 25) to an opaque ARGB value. Any other index
        /// throws, which ends reading the category list in GetEvents.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor) {
            switch (outlookColor) {
                case 0:
                    return FromRgb(241, 72, 59);
                case 1:
                    return FromRgb(251, 89, 58);
                case 2:
                    return FromRgb(254, 176, 18);
                case 3:
                    return FromRgb(253, 201, 20);
                case 4:
                    return FromRgb(78, 170, 68);
                case 5:
                    return FromRgb(120, 173, 137);
                case 6:
                    return FromRgb(38, 135, 208);
                case 7:
                    return FromRgb(72, 101, 201);
                case 8:
                    return FromRgb(92, 60, 203);
                case 9:
                    return FromRgb(139, 89, 185);
                case 10:
                    return FromRgb(239, 119, 119);
                case 11:
                    return FromRgb(239, 119, 135);
                case 12:
                    return FromRgb(243, 164, 213);
                case 13:
                    return FromRgb(39, 39, 39);
                case 14:
                    return FromRgb(111, 111, 111);
                case 15:
                    return FromRgb(105, 105, 105);
                case 16:
                    return FromRgb(146, 146, 146);
                case 17:
                    return FromRgb(185, 119, 13);
                case 18:
                    return FromRgb(195, 65, 123);
                case 19:
                    return FromRgb(235, 197, 0);
                case 20:
                    return FromRgb(177, 20, 53);
                case 21:
                    return FromRgb(168, 210, 214);
                case 22:
                    return FromRgb(91, 164, 193);
                case 23:
                    return FromRgb(61, 95, 116);
                case 24:
                    return FromRgb(39, 54, 63);
                case 25:
                    return FromRgb(146, 198, 243);
                default:
                    throw new ArgumentException("outlookColor");
            }
        }

        /// <summary>
        /// Packs the bytes under a fully opaque alpha; for example (241, 72, 59) gives 0xFFF1483B.
        /// The unchecked cast is needed because 0xFF000000 is too large for a positive int.
        /// </summary>
        private static int FromRgb(byte red, byte green, byte blue)
        {
            return unchecked((int)0xFF000000) | (red << 16) | (green << 8) | blue;
        }

        /// <summary>
        /// Resolves an item's comma-separated category text to a group by the name of its first
        /// category. Empty or null text, or a name with no matching group, yields the default
        /// group.
        /// </summary>
        public Group GetGroup(string categories)
        {

            if (_defaultGroup == null) throw new InvalidOperationException("There has to be a default group.");
            if (String.IsNullOrEmpty(categories)) return _defaultGroup;

            // Only the first category counts: "Work, Personal" becomes "Work", trimmed, and the
            // match is an exact, case-sensitive comparison on Name.
            string categoryName = categories.Split(new[] { ',' }).First().Trim();
            Group result = this.FirstOrDefault(g => g.Name == categoryName);

            if (result == null)
            {
                result = _defaultGroup;
            }
            return result;
        }
    }

    public static partial class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns one Activity per qualifying item across all given calendars, clipped to the
        /// range from..to. getNewGroup and getNewActivity supply blank objects for this method to
        /// fill in. A calendar with a null CalendarId means the namespace's default folder.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to)
        {
            List<Activity> result = new List<Activity>();
            OutlookGroups outlookGroups = new OutlookGroups();

            object outLook = null;
            try
            {
                // Attaching goes in two steps. First it tries a running Outlook instance. A
                // FileNotFoundException with that exact message is logged and the attach is tried
                // once more, while any other message is rethrown. A COMException from either
                // attempt makes it start a new instance from the ProgID instead.
                try
                {
                    try
                    {
                        outLook = Marshal.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException e)
                    {
                        if (e.Message != "Unable to find a version of the runtime to run this application") throw;
                        ErrorLogger.Log(e);
                        outLook = Marshal.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException e)
                {
                    ErrorLogger.Log(e);
                    outLook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }

                // Both the session and the MAPI namespace are needed later: the session resolves
                // folders by id, and the namespace gives the default folder and the categories.
                object outlookSession = CallMethod(outLook, "Session", BindingFlags.GetProperty);

                object mapiNamespace = CallMethod(outLook, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");

                // Categories are optional. On a COM failure or a category without a known colour,
                // events fall back to each calendar's default group.
                try
                {
                    IEnumerable outlookCategories = (IEnumerable) CallMethod(mapiNamespace, "Categories", BindingFlags.GetProperty);
                    foreach (object outlookCategory in outlookCategories)
                    {
                        // Each Outlook category becomes a group whose Id and TextData are its
                        // name. If one colour is outside 0 to 25, the loop stops there, and the
                        // categories already added are kept.
                        Group group = getNewGroup();
                        group.Name = (string) CallMethod(outlookCategory, "Name", BindingFlags.GetProperty);
                        group.Id = group.Name;
                        group.Color = OutlookGroups.MapOutlookColorToColor((int) CallMethod(outlookCategory, "Color", BindingFlags.GetProperty));
                        group.TextData = group.Name;
                        outlookGroups.Add(group);
                    }
                    Marshal.ReleaseComObject(outlookCategories);
                }
                catch (Exception e) when (e is COMException || e is ArgumentException)
                {
                }

                // Asks Outlook for items overlapping the range: they start no later than 'to' and
                // end no earlier than 'from'. The loop below refilters exactly.
                // Dates are written in the user's short date and time format, which Outlook parses.
                string restrictionFilter = "[Start] <= '" + to.ToString("g") + "' AND [End] >= '" + from.ToString("g") + "'";


                // The category groups are shared by all calendars. The default group and the
                // subject groups are rebuilt for each calendar.
                foreach (OutlookCalendar outlookCalendar in outlookCalendars)
                {
                    // The value 9 is passed unchanged to GetDefaultFolder when the calendar has no
                    // id; otherwise the folder is looked up by its id.
                    object outlookFolder = outlookCalendar.CalendarId == null
                        ? CallMethod(mapiNamespace, "GetDefaultFolder", BindingFlags.InvokeMethod, 9)
                        : CallMethod(outlookSession, "GetFolderFromID", BindingFlags.InvokeMethod, outlookCalendar.CalendarId);

                    object folderItems = CallMethod(outlookFolder, "Items", BindingFlags.InvokeMethod);

                    // TextData holds the calendar id, so it is null for the default-folder
                    // calendar. After SetDefaultGroup, items with no matching category land in
                    // this calendar's group.
                    Group defaultGroup = getNewGroup();
                    defaultGroup.Color = outlookCalendar.Color;
                    defaultGroup.Name = outlookCalendar.Name;
                    defaultGroup.Id = defaultGroup.Name;
                    defaultGroup.TextData = outlookCalendar.CalendarId;
                    outlookGroups.SetDefaultGroup(defaultGroup);

                    // Sorting and the recurrence flag are set on the items collection before
                    // Restrict is called, so the restricted collection is built from that
                    // configured collection.
                    CallMethod(folderItems, "Sort", BindingFlags.InvokeMethod, "[Start]", false);
                    CallMethod(folderItems, "IncludeRecurrences", BindingFlags.SetProperty, true);

                    object restrictedEvents = CallMethod(folderItems, "Restrict", BindingFlags.InvokeMethod, restrictionFilter);

                    object restrictedEvent = CallMethod(restrictedEvents, "GetFirst", BindingFlags.InvokeMethod);

                    // Created fresh for each calendar, so the same subject in two calendars
                    // produces two separate groups.
                    Dictionary<string, Group> groupsBySubject = new Dictionary<string, Group>();

                    while (restrictedEvent != null)
                    {
                        DateTime start = (DateTime) CallMethod(restrictedEvent, "Start", BindingFlags.GetProperty);
                        DateTime end = (DateTime) CallMethod(restrictedEvent, "End", BindingFlags.GetProperty);
                        bool allDayEvent = (bool) CallMethod(restrictedEvent, "AllDayEvent", BindingFlags.GetProperty);

                        // Timed events must overlap the range strictly and have start <= end.
                        // All-day events qualify only when they start on or before the date of
                        // 'from' and end after 'from'.
                        if ((!allDayEvent && start < to && end > from && start <= end) || (allDayEvent && start.Date <= from.Date && end > from))
                        {
                            String eventName = (string) CallMethod(restrictedEvent, "Subject", BindingFlags.GetProperty);
                            string location = (string) CallMethod(restrictedEvent, "Location", BindingFlags.GetProperty);
                            string entryId = (string) CallMethod(restrictedEvent, "EntryID", BindingFlags.GetProperty);
                            string body = (string) CallMethod(restrictedEvent, "Body", BindingFlags.GetProperty);
                            Activity activity = getNewActivity();
                            activity.TextData = entryId;
                            // A location is appended in parentheses: subject "Standup" at "Room 1"
                            // becomes "Standup - (Room 1)", and an empty location adds nothing.
                            activity.Name = eventName + (String.IsNullOrEmpty(location) ? "" : " - (" + location + ")");

                            String eventCategories = (string) CallMethod(restrictedEvent, "Categories", BindingFlags.GetProperty);
                            if (useCategories)
                            {
                                activity.Group = outlookGroups.GetGroup(eventCategories);
                            }
                            else
                            {
                                // The key is the upper-cased subject, so "standup" and "Standup"
                                // share one group, named after whichever casing appears first.
                                if (!groupsBySubject.ContainsKey(eventName.ToUpper()))
                                {
                                    Group group = getNewGroup();
                                    group.Name = eventName;
                                    group.Id = group.Name;
                                    // The colour is the subject's hash code used as an ARGB int,
                                    // so equal subjects get the same colour within a run.
                                    group.Color = eventName.GetHashCode();
                                    group.TextData = eventName;
                                    groupsBySubject[eventName.ToUpper()] = group;
                                }
                                activity.Group = groupsBySubject[eventName.ToUpper()];
                            }

                            activity.Description = body;

                            // An all-day item covers the whole requested range, from..to, rather
                            // than its own dates.
                            if (allDayEvent)
                            {
                                activity.StartLocalTime = ConvertToManicTimeDateTime(from);
                                activity.EndLocalTime = ConvertToManicTimeDateTime(to);
                                activity.Anonymous = false;
                            }
                            else
                            {
                                // Timed items are clipped to the range: an item from 08:00 to
                                // 10:00 with a range of 09:00 to 17:00 gives 09:00 to 10:00.
                                activity.StartLocalTime = ConvertToManicTimeDateTime(start >= from ? start : from);
                                activity.EndLocalTime = ConvertToManicTimeDateTime(to < end ? to : end);
                            }

                            result.Add(activity);
                        }

                        // Each item is released before GetNext fetches the next one, so only one
                        // item reference is held at a time.
                        Marshal.ReleaseComObject(restrictedEvent);
                        restrictedEvent = CallMethod(restrictedEvents, "GetNext", BindingFlags.InvokeMethod);
                    }

                    Marshal.ReleaseComObject(restrictedEvents);
                    Marshal.ReleaseComObject(folderItems);

                    Marshal.ReleaseComObject(outlookFolder);
                }

                Marshal.ReleaseComObject(mapiNamespace);
                Marshal.ReleaseComObject(outlookSession);

                return result.ToArray();
            }
            finally
            {
                if (outLook != null)
                    Marshal.ReleaseComObject(outLook);
            }
        }

        /// <summary>
        /// Lists the folders whose DefaultItemType is 1, each with its EntryID and a path such as
        /// "Mailbox/Calendar". Unlike GetEvents, this always creates the instance from the ProgID.
        /// The Outlook object is released in the finally block even if the walk throws.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            object outLook = null;
            try
            {
                outLook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));

                object outlookSession = CallMethod(outLook, "Session", BindingFlags.GetProperty);

                object outlookFolders = CallMethod(outlookSession, "Folders", BindingFlags.GetProperty);

                List<OutlookCalendarFolder> result = new List<OutlookCalendarFolder>();

                // The walk starts at level 0 with an empty parent path, so top-level names have no
                // leading slash.
                ReadFoldersRecursively(result, "", outlookFolders, 0);

                Marshal.ReleaseComObject(outlookSession);
                Marshal.ReleaseComObject(outlookFolders);

                return result;
            }
            finally
            {
                if (outLook != null)
                    Marshal.ReleaseComObject(outLook);
            }
        }

        /// <summary>
        /// Visits every folder in one collection through GetFirst and GetNext, adding matching
        /// folders to result and descending into children.
        /// </summary>
        private static void ReadFoldersRecursively(List<OutlookCalendarFolder> result, string parentPath, object outlookFolders, int level)
        {
            object outLookFolder = CallMethod(outlookFolders, "GetFirst", BindingFlags.InvokeMethod);
            while (outLookFolder != null)
            {
                try
                {
                    int defaultItemType = (int)CallMethod(outLookFolder, "DefaultItemType", BindingFlags.GetProperty);
                    object folderName = CallMethod(outLookFolder, "Name", BindingFlags.GetProperty);
                    if (defaultItemType == 1)
                    {
                        // With parent "Mailbox" and name "Calendar" the path is
                        // "Mailbox/Calendar"; at the top level it is just the name.
                        string path = (parentPath == "" ? "" : parentPath + "/") + folderName;
                        string entryID = (string)CallMethod(outLookFolder, "EntryID", BindingFlags.GetProperty);
                        result.Add(new OutlookCalendarFolder() { Id = entryID, Path = path});
                    }
                    object subFolders = CallMethod(outLookFolder, "Folders", BindingFlags.GetProperty);
                    // Children of matching folders are always searched. Other folders are searched
                    // only at level 0 or 1, so their search reaches level 2 at most.
                    if (defaultItemType == 1 || level <= 1)
                    {
                        ReadFoldersRecursively(result, (parentPath == "" ? "" : parentPath + "/") + folderName, subFolders, level + 1);
                    }
                    Marshal.ReleaseComObject(subFolders);
                }
                catch (Exception e)
                {
                    ErrorLogger.Log(e);
                }
                finally
                {
                    Marshal.ReleaseComObject(outLookFolder);
                    outLookFolder = CallMethod(outlookFolders, "GetNext", BindingFlags.InvokeMethod);
                }
            }
        }

        /// <summary>
        /// Late-bound call through reflection on the runtime type of the object, with methodType
        /// choosing between property get, property set and method call. A null o throws a
        /// NullReferenceException.
        /// </summary>
        private static object CallMethod(object o, string methodName, BindingFlags methodType, params object[] parameters)
        {
            return o.GetType().InvokeMember(methodName, methodType, null, o, parameters);
        }
    }
}
