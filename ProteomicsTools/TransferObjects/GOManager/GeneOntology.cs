/*
 * Reads an ontology file in the OBO text format into GOTerm objects keyed by id, and turns each
 * is_a or relationship line into a parent edge on the term and a child edge on the target. The
 * file also carries header lines for a username, a read-only flag and an update URL. The setters
 * for these rewrite the file on disk so the lines sit at the top, and TryUpdate replaces the file
 * with newer content from a stream. The term map is loaded lazily: a header-only read or Flush
 * leaves it null, and the next access through id2term rereads the whole file.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ProteomicsTools.TransferObjects.GOManager
{
    /// <summary>
    /// The definition text of a term plus its cross-references, grouped by prefix.
    /// </summary>
    public class Definition
    {
        public Definition()
        {
        }

        public String Description { get; set; }
        /// <summary>
        /// Stays null when the definition carries no references.
        /// </summary>
        public Dictionary<String, List<String>> References { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }

    public class GeneOntology
    {
        public static readonly String GENEONTOLOGYFILEEXTENSION = ".obo";

        public static readonly String GOUSERNAMEKEY = "telvotro_go_username:";
        public static readonly String READONLYKEY = "telvotro_readonly:";
        public static readonly String UPDATEURLKEY = "telvotro_updateurl:";
        public static readonly String DATENAMEKEY = "date:";

        /// <summary>
        /// Header keys that refreshFieldChange strips before it rewrites the file; DATENAMEKEY is
        /// not among them, so a date line is kept.
        /// </summary>
        public static HashSet<String> CUSTOMFIELDS = new HashSet<string>() { GOUSERNAMEKEY, READONLYKEY, UPDATEURLKEY };

        public static readonly String BIO_PROC = "biological_process";
        public static readonly String MOL_FUNC = "molecular_function";
        public static readonly String CEL_COMP = "cellular_component";

        /// <summary>
        /// Defaults to the time the object is built and is replaced only when the file contains a
        /// date line; TryUpdate compares incoming dates against it.
        /// </summary>
        private DateTime date = DateTime.Now;
        /// <summary>
        /// Cache of the full term map; it stays null until a full read finds at least one term.
        /// </summary>
        private Dictionary<String, GOTerm> _id2term;

        /// <summary>
        /// Group 1 captures the quoted definition text, group 2 the bracketed reference list
        /// including its brackets.
        /// </summary>
        private static Regex re = new Regex(@"""([^""]+)""\s+(\[[^\]]*\])",
        RegexOptions.Compiled);

        /// <summary>
        /// These are set only when a full read meets a term whose name equals one of the three root
        /// names.
        /// </summary>
        private GOTerm bioProcNode;
        private GOTerm molFuncNode;
        private GOTerm celCompNode;

        private string path;
        private string goUsername;

        private string updateURL;

        private bool isReadonly;

        /// <summary>
        /// Reads the header fields at once; with onlyHeader true the read stops at the first
        /// [Term], and the terms and root nodes stay unset until id2term is used.
        /// </summary>
        public GeneOntology(string path, bool onlyHeader)
        {
            this.path = path;
            readData(onlyHeader);
        }

        /// <summary>
        /// Falls back to a full read when the cache is empty; the result stays null if the file has
        /// no terms.
        /// </summary>
        private Dictionary<string, GOTerm> id2term
        {
            get
            {
                Dictionary<String, GOTerm> terms = _id2term;
                if (terms == null)
                {
                    terms = readData(false);
                }
                return terms;
            }
        }

        /// <summary>
        /// Each field is written only when it is non-empty; the read-only flag always appears
        /// because its text is True or False.
        /// </summary>
        private void writeTELVOTROFields(System.IO.StreamWriter writer)
        {
            TryAddLine(GOUSERNAMEKEY, goUsername, writer);
            TryAddLine(READONLYKEY, isReadonly.ToString(), writer);
            TryAddLine(UPDATEURLKEY, updateURL, writer);
        }

        public string UpdateLink
        {
            get { return updateURL; }
            // Saves the change at once by rewriting the file's header.
            set
            {
                updateURL = value;
                refreshFieldChange();
            }
        }

        public Dictionary<string, GOTerm> getAllTerms()
        {
            return id2term;
        }

        /// <summary>
        /// Drops the cached terms so the next lookup rereads the file, for example after TryUpdate
        /// has replaced it.
        /// </summary>
        public void Flush()
        {
            _id2term = null;
        }

        /// <summary>
        /// Makes a new instance on the same path that reads only the header; its terms load on
        /// first use.
        /// </summary>
        public GeneOntology Copy()
        {
            return new GeneOntology(path, true);
        }

        /// <summary>
        /// Scans the file line by line. Outside stanzas it picks up the header keys. A [Term] line
        /// starts an inner loop that reads the stanza until a line beginning with "["; that line
        /// stays in line, so the outer loop examines it without reading another.
        /// </summary>
        private Dictionary<String, GOTerm> readData(bool onlyHeader)
        {
            Dictionary<String, GOTerm> id2term = new Dictionary<string, GOTerm>();
            bool sawTELVOTROFields = false;

            System.IO.StreamReader reader = new System.IO.StreamReader(new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
            String line = reader.ReadLine();
            while (line != null)
            {
                // Header keys are checked on every line the outer loop sees, but lines inside a
                // term stanza are consumed by the inner loop and never reach these checks.
                if (line.StartsWith(GOUSERNAMEKEY))
                {
                    sawTELVOTROFields = true;
                    int index = line.IndexOf(':');
                    if (index != -1)
                    {
                        goUsername = nocomment(line.Substring(index + 1));
                    }
                    else
                    {
                        continue;
                    }
                }
                else if(line.StartsWith(DATENAMEKEY))
                {
                    date = parseDateKeyLine(line);
                }
                else if (line.StartsWith(READONLYKEY))
                {
                    // The key itself holds one colon, so element 1 is the value; an unparsable
                    // value leaves isReadonly false.
                    bool.TryParse(line.Split(':')[1], out isReadonly);
                }
                else if (line.StartsWith(UPDATEURLKEY))
                {
                    // Everything after the key's colon is kept, so colons inside the URL survive;
                    // unlike the username, the value is not trimmed.
                    string url = line.Substring(line.IndexOf(':') + 1);
                    updateURL = url;
                }
                
                if (line.Equals("[Term]"))
                {
                    // A header-only read stops here, so nothing from the first term on is parsed.
                    if (onlyHeader)
                    {
                        break;
                    }
                    GOTerm term = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("["))
                        {
                            break;
                        }
                        int index = line.IndexOf(':');
                        if (index != -1)
                        {
                            // Only the first id line of a stanza selects the term; lines before it
                            // are ignored because term is still null.
                            if (line.StartsWith("id:") && term == null)
                            {
                                // Creates the term if it is absent, or reuses one created earlier
                                // as a placeholder parent, so forward references end up as the
                                // same object.
                                term = getTermById(line.Substring(index + 1).Trim(), true, id2term);
                            }
                            else if (term != null)
                            {
                                if (line.StartsWith("name:"))
                                {
                                    term.Name = nocomment(line.Substring(index + 1));
                                    if (term.Name == BIO_PROC)
                                    {
                                        bioProcNode = term;
                                    }
                                    else if (term.Name == MOL_FUNC)
                                    {
                                        molFuncNode = term;
                                    }
                                    else if (term.Name == CEL_COMP)
                                    {
                                        celCompNode = term;
                                    }
                                }
                                else if (line.StartsWith("def:"))
                                {
                                    term.Def = new Definition();
                                    String defString = nocomment(line.Substring(index + 1));
                                    Match m = GeneOntology.re.Match(defString);
                                    // When the regex does not match, both groups are empty, which
                                    // gives an empty description and no references.
                                    String def = m.Groups[1].ToString();
                                    term.Def.Description = def;
                                    // Example: [GOC:abc, PMID:1] becomes GOC:abc,PMID:1, which
                                    // then yields the map GOC -> [abc], PMID -> [1].
                                    String refs = m.Groups[2].ToString().Trim(new char[] { '[', ']' });
                                    refs = refs.Replace(" ", "");
                                    if (refs.Length < 1)
                                    {
                                        // Skips to the next stanza line, so a definition with an
                                        // empty reference list keeps References null.
                                        continue;
                                    }
                                    String[] refArray = refs.Split(',');
                                    Dictionary<String, List<String>> reference = new Dictionary<String, List<String>>();
                                    // Every reference is stored, grouped by its prefix.
                                    if (refArray.Length > 0)
                                    {
                                        foreach (String pair in refArray)
                                        {
                                            String[] split = pair.Split(':');
                                            String key = split[0];
                                            String val = split[1];
                                            if (!reference.ContainsKey(key))
                                            {
                                                reference[key] = new List<string>();
                                            }
                                            reference[key].Add(val);
                                        }
                                    }
                                    term.Def.References = reference;
                                }
                                else if (line.StartsWith("namespace:"))
                                {
                                    term.NameSpace = ManagedGeneAnnotationFile.parseNamespace(nocomment(line.Substring(index + 1)));
                                }
                                else if (line.StartsWith("is_a"))
                                {
                                    // Example: "is_a: GO:0000002 ! parent name" yields the id
                                    // "GO:0000002"; nocomment drops the text after "!".
                                    String parentId = nocomment(line.Substring(index + 1));
                                    GOTerm parent = getTermById(parentId, true, id2term);
                                    term.addParent(new Relation(parent, "is_a"));
                                    parent.addChild(new Relation(term, "is_a"));
                                }
                                else if (line.StartsWith("relationship:"))
                                {
                                    // Expects "type targetId" after the key, e.g. "part_of
                                    // GO:0000003"; the type becomes the edge label at both ends.
                                    String[] split = nocomment(line.Substring(index + 1)).Trim().Split(' ');
                                    String relType = split[0];
                                    GOTerm parent = getTermById(split[1], true, id2term);
                                    term.addParent(new Relation(parent, relType));
                                    parent.addChild(new Relation(term, relType));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only lines outside a term stanza advance here; the stanza branch has already
                    // read ahead.
                    line = reader.ReadLine();
                }
            }
            reader.Close();
            // Without a username line, the file name without its extension serves as the username.
            if (!sawTELVOTROFields)
            {
                goUsername = System.IO.Path.GetFileNameWithoutExtension(path);
            }
            // An empty result is not cached, so later accesses through id2term read the file
            // again.
            if (id2term.Count > 0)
            {
                _id2term = id2term;
            }
            else
            {
                id2term = null;
            }
            return id2term;
        }

        /// <summary>
        /// Parses the text after the first colon in the format dd:MM:yyyy HH:mm; any text that
        /// fails to parse gives DateTime.MinValue.
        /// </summary>
        private static DateTime parseDateKeyLine(String line)
        {
            String dateString = line.Substring(line.IndexOf(':') + 1).Trim();
            DateTime dateTime = DateTime.MinValue;
            //"date: 15:09:2012 16:07"
            if (!DateTime.TryParseExact(dateString, "dd:MM:yyyy HH:mm", new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out dateTime))
            {
                dateTime = DateTime.MinValue;
            }
            return dateTime;
        }

        /// <summary>
        /// Copies the source into a temporary file next to the original, with the current header
        /// fields written first. The temporary file replaces the original unless the source holds a
        /// date line no newer than the current date. A source with no date line is always accepted;
        /// an unparsable date counts as MinValue and is rejected. Cached terms are not reloaded
        /// here; Flush does that.
        /// </summary>
        public bool TryUpdate(System.IO.Stream source)
        {
            bool overwrite = false;
            String tempFile = path + "tmp";
            System.IO.StreamWriter writer = new System.IO.StreamWriter(tempFile);
            writeTELVOTROFields(writer);
            overwrite = true;

            System.IO.StreamReader reader = new System.IO.StreamReader(source);
            String line = null;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith(DATENAMEKEY) && parseDateKeyLine(line) <= this.date)
                {
                    overwrite = false;
                    break;
                }
                writer.WriteLine(line);
            }
            writer.Close();
            if (overwrite)
            {
                bool success = false;
                // Delete and move are retried up to 10 times, one second apart, when they throw;
                // the return value stays true even if every attempt fails.
                for (int i = 0; i < 10 && !success; i++)
                {
                    try
                    {
                        System.IO.File.Delete(path);
                        System.IO.File.Move(tempFile, path);
                        success = true;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            else
            {
                System.IO.File.Delete(tempFile);
            }
            return overwrite;
        }

        /// <summary>
        /// A null or empty value produces no line, so an unset field disappears from the file.
        /// </summary>
        private void TryAddLine(String key, String value, System.IO.StreamWriter writer)
        {
            if(!String.IsNullOrEmpty(value))
            {
                writer.WriteLine(key + value);
            }
        }

        public bool Readonly
        {
            get { return isReadonly; }
        }

        /// <summary>
        /// Rewrites the file with the current header fields first and the old content after them,
        /// dropping older copies of those fields. Only lines up to the first [Term] are checked, so
        /// a key-like line inside a stanza is kept. Any exception is swallowed and reported as
        /// false.
        /// </summary>
        private bool refreshFieldChange()
        {
            try
            {
                String tempFile = System.IO.Path.GetTempFileName();
                System.IO.StreamReader reader = new System.IO.StreamReader(path);
                System.IO.StreamWriter writer = new System.IO.StreamWriter(tempFile);
                bool fieldsAtStart = true;
                writeTELVOTROFields(writer);

                String line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    bool skip = false;
                    if(fieldsAtStart)
                    {
                        foreach(String s in CUSTOMFIELDS)
                        {
                            if(line.StartsWith(s))
                            {
                                skip = true;
                                break;
                            }
                        }
                        // This check follows the skip test, so the [Term] line itself is still
                        // written.
                        if(line.Equals("[Term]"))
                        {
                            fieldsAtStart = false;
                        }
                    }

                    if(!skip)
                    {
                        writer.WriteLine(line);
                    }
                }
                reader.Close();
                writer.Close();
                System.IO.File.Delete(path);
                System.IO.File.Move(tempFile, path);
                return true;
            }
            catch
            {
            }
            return false;
        }

        public bool setGoUsername(string username)
        {
            goUsername = username;
            return refreshFieldChange();
        }

        public string getGoUsername()
        {
            return this.goUsername;
        }

        /// <summary>
        /// The non-short-circuit &amp; runs TryGetValue in every case; with create false, a missing
        /// id returns null.
        /// </summary>
        private GOTerm getTermById(String id, bool create, Dictionary<String, GOTerm> dic)
        {
            GOTerm returnTerm = null;
            if (!dic.TryGetValue(id, out returnTerm) & create)
            {
                returnTerm = new GOTerm(id);
                dic.Add(id, returnTerm);
            }
            return returnTerm;
        }

        /// <summary>
        /// Cuts the text at the first "!" and trims it, e.g. " GO:1 ! name " becomes "GO:1".
        /// </summary>
        private static String nocomment(String s)
        {
            int index = s.IndexOf('!');
            if (index != -1)
            {
                s = s.Substring(0, index);
            }
            return s.Trim();
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id, unlike tryGetTermById.
        /// </summary>
        public GOTerm getTermById(String id)
        {
            return id2term[id];
        }

        public bool tryGetTermById(String id, out GOTerm goTerm)
        {
            // A null id returns false instead of reaching the dictionary.
            if (id != null && id2term.ContainsKey(id))
            {
                goTerm = id2term[id];
                return true;
            }
            goTerm = null;
            return false;
        }

        public string FilePath
        {
            get { return path; }
        }

        /// <summary>
        /// Null until the full term list has been read, because only that read sets the root nodes.
        /// </summary>
        public GOTerm BioProcRoot
        {
            get { return bioProcNode; }
        }

        public GOTerm MolFuncRoot
        {
            get { return molFuncNode; }
        }

        public GOTerm CelCompRoot
        {
            get { return celCompNode; }
        }
    }
}
