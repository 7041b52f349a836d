// Stand-in for the work item tracking part of the Team Foundation Server client library
// (Microsoft.TeamFoundation.WorkItemTracking.Client): projects, work item types, work items and
// WIQL queries, read from and saved to the collections in TfsServer.xml.
namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Microsoft.TeamFoundation.Client;

    /// <summary>
    /// Work item store options (rules are not enforced here in any case).
    /// </summary>
    public enum WorkItemStoreFlags
    {
        /// <summary>
        /// Fields may be written without the process template's rules.
        /// </summary>
        BypassRules = 1
    }

    /// <summary>
    /// Save options.
    /// </summary>
    public enum SaveFlags
    {
        /// <summary>
        /// Merge the changes into the stored item.
        /// </summary>
        MergeAll = 1
    }

    /// <summary>
    /// Reference names of the system fields.
    /// </summary>
    public static class CoreFieldReferenceNames
    {
        /// <summary>Assigned To.</summary>
        public const string AssignedTo = "System.AssignedTo";

        /// <summary>Description.</summary>
        public const string Description = "System.Description";

        /// <summary>State.</summary>
        public const string State = "System.State";

        /// <summary>Reason.</summary>
        public const string Reason = "System.Reason";

        /// <summary>Title.</summary>
        public const string Title = "System.Title";

        /// <summary>History.</summary>
        public const string History = "System.History";

        /// <summary>Team Project.</summary>
        public const string TeamProject = "System.TeamProject";

        /// <summary>ID.</summary>
        public const string Id = "System.Id";
    }

    /// <summary>
    /// The work items of one project collection.
    /// </summary>
    public class WorkItemStore
    {
        /// <summary>
        /// Initializes a new instance of the WorkItemStore class, checking the collection's
        /// address and credentials.
        /// </summary>
        /// <param name="teamProjectCollection">collection connection.</param>
        /// <param name="flags">options.</param>
        public WorkItemStore(TfsTeamProjectCollection teamProjectCollection, WorkItemStoreFlags flags)
        {
            if (teamProjectCollection == null)
            {
                throw new ArgumentNullException(nameof(teamProjectCollection));
            }

            teamProjectCollection.Read((collection, user) => collection);
            this.TeamProjectCollection = teamProjectCollection;
            this.Projects = new ProjectCollection(this);
        }

        /// <summary>
        /// Gets the collection connection.
        /// </summary>
        public TfsTeamProjectCollection TeamProjectCollection { get; }

        /// <summary>
        /// Gets the collection's projects.
        /// </summary>
        public ProjectCollection Projects { get; }
    }

    /// <summary>
    /// Projects of a store, looked up by name.
    /// </summary>
    public class ProjectCollection
    {
        /// <summary>
        /// Owning store.
        /// </summary>
        private readonly WorkItemStore store;

        /// <summary>
        /// Initializes a new instance of the ProjectCollection class.
        /// </summary>
        /// <param name="store">owning store.</param>
        internal ProjectCollection(WorkItemStore store)
        {
            this.store = store;
        }

        /// <summary>
        /// Gets a project by name; an unknown name throws DeniedOrNotExistException.
        /// </summary>
        /// <param name="projectName">project name.</param>
        /// <returns>the project.</returns>
        public Project this[string projectName] =>
            new Project(this.store, this.store.TeamProjectCollection.Read((collection, user) => Project.Find(collection, projectName)));
    }

    /// <summary>
    /// A team project.
    /// </summary>
    public class Project
    {
        /// <summary>
        /// Initializes a new instance of the Project class.
        /// </summary>
        /// <param name="store">owning store.</param>
        /// <param name="element">project element.</param>
        internal Project(WorkItemStore store, XElement element)
        {
            this.Store = store;
            this.Name = (string)element.Attribute("Name");
            this.WorkItemTypes = new WorkItemTypeCollection(this);
        }

        /// <summary>
        /// Gets the project's work item types.
        /// </summary>
        public WorkItemTypeCollection WorkItemTypes { get; }

        /// <summary>
        /// Gets the owning store.
        /// </summary>
        internal WorkItemStore Store { get; }

        /// <summary>
        /// Gets the project name.
        /// </summary>
        internal string Name { get; }

        /// <summary>
        /// Finds a project element in a collection element.
        /// </summary>
        /// <param name="collection">collection element.</param>
        /// <param name="name">project name.</param>
        /// <returns>the project element.</returns>
        internal static XElement Find(XElement collection, string name) =>
            ServerFile.Named(collection.Elements("Project"), "Name", name)
            ?? throw new DeniedOrNotExistException("The project " + name + " does not exist or you do not have access to it.");
    }

    /// <summary>
    /// Work item types of a project, looked up by name.
    /// </summary>
    public class WorkItemTypeCollection
    {
        /// <summary>
        /// Owning project.
        /// </summary>
        private readonly Project project;

        /// <summary>
        /// Initializes a new instance of the WorkItemTypeCollection class.
        /// </summary>
        /// <param name="project">owning project.</param>
        internal WorkItemTypeCollection(Project project)
        {
            this.project = project;
        }

        /// <summary>
        /// Gets a type by name; a missing one throws WorkItemTypeDeniedOrNotExistException.
        /// </summary>
        /// <param name="typeName">type name.</param>
        /// <returns>the type.</returns>
        public WorkItemType this[string typeName] =>
            this.project.Store.TeamProjectCollection.Read((collection, user) => WorkItemType.Find(this.project, collection, typeName));
    }

    /// <summary>
    /// A work item type and its fields.
    /// </summary>
    public class WorkItemType
    {
        /// <summary>
        /// Field reference names keyed by field name and by reference name.
        /// </summary>
        private readonly Dictionary<string, string> referenceNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the WorkItemType class.
        /// </summary>
        /// <param name="project">owning project.</param>
        /// <param name="element">type element.</param>
        private WorkItemType(Project project, XElement element)
        {
            this.Project = project;
            this.Name = (string)element.Attribute("Name");
            foreach (XElement field in element.Elements("Field"))
            {
                this.referenceNames[(string)field.Attribute("Name")] = (string)field.Attribute("ReferenceName");
                this.referenceNames[(string)field.Attribute("ReferenceName")] = (string)field.Attribute("ReferenceName");
            }
        }

        /// <summary>
        /// Gets the owning project.
        /// </summary>
        internal Project Project { get; }

        /// <summary>
        /// Gets the type name.
        /// </summary>
        internal string Name { get; }

        /// <summary>
        /// Builds a project's type from a collection element.
        /// </summary>
        /// <param name="project">owning project.</param>
        /// <param name="collection">collection element.</param>
        /// <param name="name">type name.</param>
        /// <returns>the type.</returns>
        internal static WorkItemType Find(Project project, XElement collection, string name)
        {
            XElement element = ServerFile.Named(Project.Find(collection, project.Name).Elements("WorkItemType"), "Name", name)
                ?? throw new WorkItemTypeDeniedOrNotExistException("The work item type " + name + " does not exist in project " + project.Name + ".");
            return new WorkItemType(project, element);
        }

        /// <summary>
        /// Gives the reference name of a field named by name or reference name.
        /// </summary>
        /// <param name="name">field name or reference name.</param>
        /// <returns>the reference name.</returns>
        internal string ReferenceName(string name)
        {
            string referenceName;
            if (name == null || !this.referenceNames.TryGetValue(name, out referenceName))
            {
                throw new FieldDefinitionNotExistException("The field " + name + " does not exist in work item type " + this.Name + ".");
            }

            return referenceName;
        }
    }

    /// <summary>
    /// A work item: new (Id 0) until saved.
    /// </summary>
    public class WorkItem
    {
        /// <summary>
        /// Current field values by reference name.
        /// </summary>
        private Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Field values as last loaded or saved.
        /// </summary>
        private Dictionary<string, object> stored = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the WorkItem class.
        /// </summary>
        /// <param name="type">work item type.</param>
        public WorkItem(WorkItemType type)
        {
            this.Type = type ?? throw new ArgumentNullException(nameof(type));
            this.Fields = new FieldCollection(this);
            this.Attachments = new AttachmentCollection();
        }

        /// <summary>
        /// Gets the id: 0 until saved.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get { return this.Text(CoreFieldReferenceNames.Title); }
            set { this.Fields[CoreFieldReferenceNames.Title].Value = value; }
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public string State
        {
            get { return this.Text(CoreFieldReferenceNames.State); }
            set { this.Fields[CoreFieldReferenceNames.State].Value = value; }
        }

        /// <summary>
        /// Gets or sets the reason.
        /// </summary>
        public string Reason
        {
            get { return this.Text(CoreFieldReferenceNames.Reason); }
            set { this.Fields[CoreFieldReferenceNames.Reason].Value = value; }
        }

        /// <summary>
        /// Gets or sets the history entry.
        /// </summary>
        public string History
        {
            get { return this.Text(CoreFieldReferenceNames.History); }
            set { this.Fields[CoreFieldReferenceNames.History].Value = value; }
        }

        /// <summary>
        /// Gets the fields.
        /// </summary>
        public FieldCollection Fields { get; }

        /// <summary>
        /// Gets the attachments added since the last save.
        /// </summary>
        public AttachmentCollection Attachments { get; }

        /// <summary>
        /// Gets a value indicating whether the item is new or changed since it was loaded, opened or saved.
        /// </summary>
        public bool IsDirty =>
            this.Id == 0 || this.Attachments.Pending.Count > 0 || this.values.Count != this.stored.Count
            || this.values.Any(pair => !this.stored.TryGetValue(pair.Key, out object old) || !Equals(old, pair.Value));

        /// <summary>
        /// Gets the work item type.
        /// </summary>
        internal WorkItemType Type { get; }

        /// <summary>
        /// Opens the item for editing: an unchanged saved item is read again from the server.
        /// </summary>
        public void Open()
        {
            if (this.Id != 0 && !this.IsDirty)
            {
                this.Type.Project.Store.TeamProjectCollection.Read((collection, user) =>
                {
                    this.Load(Find(collection, this.Id));
                    return this;
                });
            }
        }

        /// <summary>
        /// Closes the item, dropping unsaved changes.
        /// </summary>
        public void Close()
        {
            this.values = new Dictionary<string, object>(this.stored, StringComparer.OrdinalIgnoreCase);
            this.Attachments.Pending.Clear();
        }

        /// <summary>
        /// Gives the invalid fields: an empty title is invalid.
        /// </summary>
        /// <returns>the invalid Field objects.</returns>
        public ArrayList Validate()
        {
            var invalid = new ArrayList();
            if (string.IsNullOrWhiteSpace(this.Title))
            {
                invalid.Add(this.Fields[CoreFieldReferenceNames.Title]);
            }

            return invalid;
        }

        /// <summary>
        /// Saves the item: a new one gets the collection's next id and its project; the added
        /// attachments' contents are copied into the server.
        /// </summary>
        /// <param name="saveFlags">options.</param>
        public void Save(SaveFlags saveFlags)
        {
            if (this.Validate().Count > 0)
            {
                throw new ValidationException("The work item cannot be saved: its title is empty.");
            }

            List<XElement> files = this.Attachments.Pending
                .Select(attachment => new XElement("Attachment", new XAttribute("Name", attachment.Name), Convert.ToBase64String(File.ReadAllBytes(attachment.LocalPath))))
                .ToList();
            var saved = new Dictionary<string, object>(this.values, StringComparer.OrdinalIgnoreCase);
            int id = this.Id;
            this.Type.Project.Store.TeamProjectCollection.Update(collection =>
            {
                XElement element;
                if (id == 0)
                {
                    XElement items = collection.Element("WorkItems") ?? new XElement("WorkItems");
                    if (items.Parent == null)
                    {
                        collection.Add(items);
                    }

                    id = items.Elements("WorkItem").Select(item => (int)item.Attribute("Id")).DefaultIfEmpty().Max() + 1;
                    element = new XElement("WorkItem", new XAttribute("Id", id), new XAttribute("Project", this.Type.Project.Name), new XAttribute("Type", this.Type.Name));
                    items.Add(element);
                    saved[CoreFieldReferenceNames.TeamProject] = this.Type.Project.Name;
                    saved[CoreFieldReferenceNames.Id] = id;
                }
                else
                {
                    element = Find(collection, id);
                }

                element.Elements("Field").Remove();
                element.AddFirst(saved.Select(pair => new XElement("Field", new XAttribute("Ref", pair.Key), Convert.ToString(pair.Value, CultureInfo.InvariantCulture))));
                element.Add(files);
            });
            this.Id = id;
            this.values = saved;
            this.stored = new Dictionary<string, object>(saved, StringComparer.OrdinalIgnoreCase);
            this.Attachments.Pending.Clear();
        }

        /// <summary>
        /// Builds a saved item from its element.
        /// </summary>
        /// <param name="store">store it is read through.</param>
        /// <param name="collection">collection element.</param>
        /// <param name="element">work item element.</param>
        /// <returns>the item.</returns>
        internal static WorkItem FromElement(WorkItemStore store, XElement collection, XElement element)
        {
            var project = new Project(store, Project.Find(collection, (string)element.Attribute("Project")));
            var item = new WorkItem(WorkItemType.Find(project, collection, (string)element.Attribute("Type")));
            item.Load(element);
            return item;
        }

        /// <summary>
        /// Gives a field value.
        /// </summary>
        /// <param name="referenceName">reference name.</param>
        /// <returns>the value, or null.</returns>
        internal object GetValue(string referenceName) => this.values.TryGetValue(referenceName, out object value) ? value : null;

        /// <summary>
        /// Sets a field value; null clears it.
        /// </summary>
        /// <param name="referenceName">reference name.</param>
        /// <param name="value">new value.</param>
        internal void SetValue(string referenceName, object value)
        {
            if (value == null)
            {
                this.values.Remove(referenceName);
            }
            else
            {
                this.values[referenceName] = value;
            }
        }

        /// <summary>
        /// Finds a saved item's element.
        /// </summary>
        /// <param name="collection">collection element.</param>
        /// <param name="id">work item id.</param>
        /// <returns>the element.</returns>
        private static XElement Find(XElement collection, int id) =>
            collection.Elements("WorkItems").Elements("WorkItem").FirstOrDefault(item => (int)item.Attribute("Id") == id)
            ?? throw new DeniedOrNotExistException("Work item " + id + " does not exist.");

        /// <summary>
        /// Takes the id and field values from an element.
        /// </summary>
        /// <param name="element">work item element.</param>
        private void Load(XElement element)
        {
            this.Id = (int)element.Attribute("Id");
            this.stored = element.Elements("Field").ToDictionary(
                field => (string)field.Attribute("Ref"),
                field => CoreFieldReferenceNames.Id.Equals((string)field.Attribute("Ref"), StringComparison.OrdinalIgnoreCase) ? (object)int.Parse(field.Value, CultureInfo.InvariantCulture) : field.Value,
                StringComparer.OrdinalIgnoreCase);
            this.values = new Dictionary<string, object>(this.stored, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gives a field value as text.
        /// </summary>
        /// <param name="referenceName">reference name.</param>
        /// <returns>the text; empty when unset.</returns>
        private string Text(string referenceName) => Convert.ToString(this.Fields[referenceName].Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Fields of a work item, by name or reference name.
    /// </summary>
    public class FieldCollection
    {
        /// <summary>
        /// Owning item.
        /// </summary>
        private readonly WorkItem item;

        /// <summary>
        /// Initializes a new instance of the FieldCollection class.
        /// </summary>
        /// <param name="item">owning item.</param>
        internal FieldCollection(WorkItem item)
        {
            this.item = item;
        }

        /// <summary>
        /// Gets a field; one the type lacks throws FieldDefinitionNotExistException.
        /// </summary>
        /// <param name="name">field name or reference name.</param>
        /// <returns>the field.</returns>
        public Field this[string name] => new Field(this.item, this.item.Type.ReferenceName(name));
    }

    /// <summary>
    /// One field of a work item.
    /// </summary>
    public class Field
    {
        /// <summary>
        /// Owning item.
        /// </summary>
        private readonly WorkItem item;

        /// <summary>
        /// Field reference name.
        /// </summary>
        private readonly string referenceName;

        /// <summary>
        /// Initializes a new instance of the Field class.
        /// </summary>
        /// <param name="item">owning item.</param>
        /// <param name="referenceName">reference name.</param>
        internal Field(WorkItem item, string referenceName)
        {
            this.item = item;
            this.referenceName = referenceName;
        }

        /// <summary>
        /// Gets or sets the value (null when unset).
        /// </summary>
        public object Value
        {
            get { return this.item.GetValue(this.referenceName); }
            set { this.item.SetValue(this.referenceName, value); }
        }
    }

    /// <summary>
    /// A file to attach to a work item.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Initializes a new instance of the Attachment class.
        /// </summary>
        /// <param name="path">local file; its contents are read when the work item is saved.</param>
        public Attachment(string path)
        {
            this.LocalPath = path ?? throw new ArgumentNullException(nameof(path));
            this.Name = Path.GetFileName(path);
        }

        /// <summary>
        /// Gets the file name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the local file's path.
        /// </summary>
        internal string LocalPath { get; }
    }

    /// <summary>
    /// Attachments added to a work item and not yet saved.
    /// </summary>
    public class AttachmentCollection
    {
        /// <summary>
        /// Gets the attachments waiting for the next save.
        /// </summary>
        internal List<Attachment> Pending { get; } = new List<Attachment>();

        /// <summary>
        /// Adds an attachment.
        /// </summary>
        /// <param name="attachment">attachment.</param>
        /// <returns>its index.</returns>
        public int Add(Attachment attachment)
        {
            this.Pending.Add(attachment ?? throw new ArgumentNullException(nameof(attachment)));
            return this.Pending.Count - 1;
        }
    }

    /// <summary>
    /// A WIQL query of the form SELECT * FROM WorkItems WHERE [ref] = @name (AND ...)
    /// [ORDER BY [System.Id]], over the work items of the store's collection.
    /// </summary>
    public class Query
    {
        /// <summary>
        /// The statement shape understood here.
        /// </summary>
        private static readonly Regex Statement = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s+WorkItems\s+WHERE\s+(?<where>.+?)(?<order>\s+ORDER\s+BY\s+\[System\.Id\])?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// One condition: [ref] = @name.
        /// </summary>
        private static readonly Regex Condition = new Regex(@"^\[(?<field>[^\]]+)\]\s*=\s*@(?<name>\w+)$");

        /// <summary>
        /// Store queried.
        /// </summary>
        private readonly WorkItemStore store;

        /// <summary>
        /// Conditions: field reference name and wanted value.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> conditions = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Whether the results are ordered by id.
        /// </summary>
        private readonly bool orderById;

        /// <summary>
        /// Initializes a new instance of the Query class; a statement of another shape, or a
        /// @name the context lacks, throws ValidationException.
        /// </summary>
        /// <param name="store">store to query.</param>
        /// <param name="wiql">WIQL text.</param>
        /// <param name="context">values of the @names.</param>
        public Query(WorkItemStore store, string wiql, IDictionary context)
        {
            this.store = store ?? throw new ArgumentNullException(nameof(store));
            Match statement = Statement.Match(wiql ?? string.Empty);
            if (!statement.Success)
            {
                throw new ValidationException("Unsupported query: " + wiql);
            }

            foreach (string part in Regex.Split(statement.Groups["where"].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
            {
                Match condition = Condition.Match(part.Trim());
                if (!condition.Success)
                {
                    throw new ValidationException("Unsupported query condition: " + part);
                }

                string name = condition.Groups["name"].Value;
                if (context == null || !context.Contains(name))
                {
                    throw new ValidationException("The query uses @" + name + " but no value was given for it.");
                }

                this.conditions.Add(new KeyValuePair<string, string>(condition.Groups["field"].Value, Convert.ToString(context[name], CultureInfo.InvariantCulture)));
            }

            this.orderById = statement.Groups["order"].Success;
        }

        /// <summary>
        /// Runs the query.
        /// </summary>
        /// <returns>the matching work items.</returns>
        public WorkItemCollection RunQuery()
        {
            return new WorkItemCollection(this.store.TeamProjectCollection.Read((collection, user) =>
            {
                IEnumerable<XElement> found = collection.Elements("WorkItems").Elements("WorkItem").Where(this.Matches);
                if (this.orderById)
                {
                    found = found.OrderBy(item => (int)item.Attribute("Id"));
                }

                return found.Select(item => WorkItem.FromElement(this.store, collection, item)).ToList();
            }));
        }

        /// <summary>
        /// Tells whether a work item element meets every condition (text compared ignoring case).
        /// </summary>
        /// <param name="item">work item element.</param>
        /// <returns>true when it matches.</returns>
        private bool Matches(XElement item)
        {
            return this.conditions.All(condition => string.Equals(
                (string)ServerFile.Named(item.Elements("Field"), "Ref", condition.Key) ?? string.Empty,
                condition.Value,
                StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Results of a query.
    /// </summary>
    public class WorkItemCollection : IEnumerable
    {
        /// <summary>
        /// The work items.
        /// </summary>
        private readonly List<WorkItem> items;

        /// <summary>
        /// Initializes a new instance of the WorkItemCollection class.
        /// </summary>
        /// <param name="items">the work items.</param>
        internal WorkItemCollection(List<WorkItem> items)
        {
            this.items = items;
        }

        /// <summary>
        /// Gets the number of work items.
        /// </summary>
        public int Count => this.items.Count;

        /// <summary>
        /// Gets a work item by position.
        /// </summary>
        /// <param name="index">position.</param>
        /// <returns>the work item.</returns>
        public WorkItem this[int index] => this.items[index];

        /// <inheritdoc/>
        public IEnumerator GetEnumerator() => this.items.GetEnumerator();
    }
}
