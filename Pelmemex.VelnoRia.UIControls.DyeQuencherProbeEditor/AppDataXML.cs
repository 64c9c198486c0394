/*
 * Loads the dye, quencher and probe-type lists and the default auto-exposure values from the
 * application-data XML file, and the emission and excitation filter lists from the system XML
 * file, through GXDFile and GXDElement. Each loader clears its own list, reads its section's count
 * attribute N, and then looks up child elements named with a fixed prefix and the numbers 1 to N,
 * so reading and writing both depend on that naming. An editor changes the lists in memory with
 * the Add and Remove methods, and SaveXMLFile validates them, copies the current file to a .bak
 * file, re-reads the file and replaces the Dyes, Quenchers and ProbeTypes sections. The five lists
 * and the AutoExposure field are the state all these methods share. A probe passes the save only
 * if its dye and quencher are in the lists at that moment, and calling SaveXMLFile before the
 * loaders writes sections with counts of zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pelmemex.Common.Seldenor.Tools.Xml;
using Pelmemex.VelnoRia;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.UIControls.DyeQuencherProbeEditor
{
    /// <summary>
    /// The dyes, quenchers, probe types and default auto-exposure values from the application-data
    /// file, plus the filter positions from the system file.
    /// </summary>
    public class AppDataXML
    {
        /// <summary>
        /// Untyped lists; only the typed Add methods and the loaders put items in, which lets the
        /// array properties cast every item with ToArray.
        /// </summary>
        private ArrayList emissionFilters = new ArrayList();
        private ArrayList excitationFilters = new ArrayList();
        private ArrayList dyes = new ArrayList();
        private ArrayList quenchers = new ArrayList();
        private ArrayList probes = new ArrayList();

        public AppDataXML()
        {
        }

        /// <summary>
        /// A public field that LoadDyeDefinitions and SaveXMLFile read and write in place.
        /// </summary>
        public DefaultAutoExposure AutoExposure;

        //#########################################################
        //Loading Filter Definitions
        //#########################################################
        public FilterParameters[] EmissionFilters
        {
            // Returns a new array on each access; adding to or removing from that array does not
            // change the list, though the FilterParameters objects in it are the ones held here.
            get { return (FilterParameters[])emissionFilters.ToArray(typeof(FilterParameters)); }
        }
        public FilterParameters[] ExcitationFilters
        {
            get { return (FilterParameters[])excitationFilters.ToArray(typeof(FilterParameters)); }
        }

        //#########################################################
        //Loading DyeDefinitions
        //#########################################################
        public DyeDefinition[] Dyes
        {
            // Like the other array properties, this builds a new array on every read, so loops
            // below that index Dyes copy the whole list on each pass.
            get { return (DyeDefinition[])dyes.ToArray(typeof(DyeDefinition)); }
        }
        /// <summary>
        /// An exact, case-sensitive match, while SaveXMLFile tests for duplicates ignoring case.
        /// Returns the first match, or null when the name is null or absent.
        /// </summary>
        public DyeDefinition GetDyeByName(string name)
        {
            // A linear scan over a fresh copy; for example, with dyes named "FAM" and "VIC",
            // asking for "fam" returns null.
            for (int i = 0; i < Dyes.Length; i++)
            {
                DyeDefinition d = Dyes[i];
                if (d.Name == name)
                {
                    return d;
                }
            }
            return null;
        }
        /// <summary>
        /// No blank-name or duplicate check here; both are caught only when SaveXMLFile validates.
        /// </summary>
        public void AddDye(DyeDefinition dye)
        {
            dyes.Add(dye);
        }
        public void RemoveDye(DyeDefinition dye)
        {
            // ArrayList.Remove drops the first item equal to dye and does nothing when there is
            // none; removing a dye that a probe still names makes the next SaveXMLFile reject that
            // probe.
            dyes.Remove(dye);
        }

        //#########################################################
        //Loading QuencherDefinitions
        //#########################################################
        public QuencherDefinition[] Quenchers
        {
            get { return (QuencherDefinition[])quenchers.ToArray(typeof(QuencherDefinition)); }
        }
        /// <summary>
        /// Used by SaveXMLFile to check each probe's quencher, with the same exact-name rule as
        /// GetDyeByName.
        /// </summary>
        public QuencherDefinition GetQuencherByName(string name)
        {
            for (int i = 0; i < Quenchers.Length; i++)
            {
                QuencherDefinition q = Quenchers[i];
                if (q.Name == name)
                {
                    return q;
                }
            }
            return null;
        }
        public void AddQuencher(QuencherDefinition quencher)
        {
            // As with AddDye, nothing is checked until SaveXMLFile runs.
            quenchers.Add(quencher);
        }
        public void RemoveQuencher(QuencherDefinition quencher)
        {
            // A quencher removed while a probe still names it makes the next save fail for that
            // probe.
            quenchers.Remove(quencher);
        }

        //#########################################################
        //Loading ProbeDefinitions
        //#########################################################
        public ProbeDefinition[] Probes
        {
            get { return (ProbeDefinition[])probes.ToArray(typeof(ProbeDefinition)); }
        }
        public void AddProbe(ProbeDefinition probe)
        {
            // Probes refer to their dye and quencher only by the names in DyeName and
            // QuencherName, which SaveXMLFile looks up.
            probes.Add(probe);
        }
        public void RemoveProbe(ProbeDefinition probe)
        {
            probes.Remove(probe);
        }

        /// <summary>
        /// Errors are swallowed: a missing file or section leaves an empty list, and a bad count
        /// stops loading. Entries are read as ProbeType1..ProbeTypeN, with N from iNumOfProbeTypes;
        /// missing numbers are skipped. For example N=3 with only ProbeType1 and ProbeType3 present
        /// gives two probes.
        /// </summary>
        public void LoadProbeDefinitions()
        {
            // Clearing happens before the try, so any failure below leaves an empty or partly
            // filled list, never the previous contents.
            probes.Clear();
            // The same application-data file is read again by each of the three loaders that use
            // it.
            string filepath = XML_FILE_PATH.strAppDataXmlfile;
            try
            {
                GXDFile xml = new GXDFile();
                xml.ReadFile(filepath);
                // The file's top-level element must be AppData_XML; GetElement with create false
                // returns null otherwise.
                GXDElement root = xml.GetElement("AppData_XML", false);
                if (root == null)
                {
                    // Thrown only to reach the outer catch, which swallows it, so the caller sees
                    // no error and gets an empty list.
                    throw new GXDException("Invalid configuration file");
                }
                GXDElement probetypes = root.GetElement("ProbeTypes", false);
                if (probetypes == null)
                {
                    throw new GXDException("Invalid configuration file");
                }
                // A missing or non-integer count throws and ends loading; a count of zero or less
                // loads nothing even when ProbeType elements exist.
                int numofprobes = probetypes.GetAttributeValueAsInt("iNumOfProbeTypes");
                for (int i = 0; i < numofprobes; i++)
                {
                    // For i = 0 this is "ProbeType1", matching the 1-based names SaveXMLFile
                    // writes.
                    string name = "ProbeType" + (i + 1).ToString();
                    GXDElement node = probetypes.GetElement(name, false);
                    if (node != null)
                    {
                        ProbeDefinition temp = new ProbeDefinition();
                        // A missing or bad attribute stops filling this probe but still adds it,
                        // so later fields keep their default values.
                        try
                        {
                            // Name is read first, so a probe lacking Name is still added but with
                            // no field taken from the file.
                            temp.Name = node.GetAttributeValueAsString("Name");
                            temp.ReferenceID = node.GetAttributeValueAsString("ReferenceID");
                            temp.Barcode = node.GetAttributeValueAsString("Barcode");
                            temp.Description = node.GetAttributeValueAsString("Description");
                            temp.DyeName = node.GetAttributeValueAsString("ReporterDye");
                            temp.QuencherName = node.GetAttributeValueAsString("Quencher");
                            temp.Exposure.dTargetInitialUpperIntensity = node.GetAttributeValueAsDouble("dTargetInitialUpperIntensity");
                            temp.Exposure.dTargetInitialLowerIntensity = node.GetAttributeValueAsDouble("dTargetInitialLowerIntensity");
                            temp.Exposure.dTargetInitialDesiredIntensity = node.GetAttributeValueAsDouble("dTargetInitialDesiredIntensity");
                            temp.Exposure.dDefaultExposureTime = node.GetAttributeValueAsDouble("dDefaultExposureTime");
                        }
                        catch
                        {
                        }
                        probes.Add(temp);
                    }
                }
            }
            catch
            {
            }
        }

        //#########################################################
        //Load Quencher Definitions
        //#########################################################
        public void LoadQuencherDefinitions()
        {
            // Same clear-then-load pattern as LoadProbeDefinitions, over Quencher1..QuencherN
            // counted by iNumOfQuenchers.
            quenchers.Clear();
            string filepath = XML_FILE_PATH.strAppDataXmlfile;
            try
            {
                GXDFile xml = new GXDFile();
                xml.ReadFile(filepath);
                GXDElement root = xml.GetElement("AppData_XML", false);
                if (root == null)
                {
                    throw new GXDException("Invalid configuration file");
                }
                GXDElement node = root.GetElement("Quenchers", false);
                if (node == null)
                {
                    throw new GXDException("Invalid configuration file");
                }
                // A bad count is swallowed by the outer catch, leaving the quencher list empty.
                int numofquenchers = node.GetAttributeValueAsInt("iNumOfQuenchers");
                for (int i = 0; i < numofquenchers; i++)
                {
                    string name = "Quencher" + (i + 1).ToString();
                    GXDElement qnode = node.GetElement(name, false);
                    if (qnode != null)
                    {
                        // Attributes are read in order; the first missing or unparsable one skips
                        // all later ones, yet the quencher is still added below.
                        QuencherDefinition quencher = new QuencherDefinition();
                        try
                        {
                            quencher.Name = qnode.GetAttributeValueAsString("Name");
                            quencher.ReferenceID = qnode.GetAttributeValueAsString("ReferenceID");
                            quencher.Barcode = qnode.GetAttributeValueAsString("Barcode");
                            quencher.Description = qnode.GetAttributeValueAsString("Description");
                            // Parsed as a boolean, so it must read "True" or "False".
                            quencher.EmissionType = qnode.GetAttributeValueAsBool("bEmissionType");
                            quencher.EmissionWaveLength = qnode.GetAttributeValueAsDouble("EmissionWaveLength");
                            quencher.ExcitationWaveLength = qnode.GetAttributeValueAsDouble("ExcitationWaveLength");
                            // The file key is EmissionFilterBandwidth, not the property's name;
                            // dyes use the same key names.
                            quencher.EmissionFilterWaveBandwidth = qnode.GetAttributeValueAsDouble("EmissionFilterBandwidth");
                            quencher.EmissionFilterWaveLength = qnode.GetAttributeValueAsDouble("EmissionFilterWaveLength");
                            quencher.ExcitationFilterWaveBandwidth = qnode.GetAttributeValueAsDouble("ExcitationFilterBandwidth");
                            quencher.ExcitationFilterWaveLength = qnode.GetAttributeValueAsDouble("ExcitationFilterWaveLength");
                        }
                        catch
                        {
                        }
                        quenchers.Add(quencher);
                    }
                }
            }
            catch
            {
            }
        }

        //#########################################################
        //Load Dye Definitions
        //#########################################################
        public void LoadDyeDefinitions()
        {
            // Only the dye list is cleared; AutoExposure is not reset, so earlier values stay when
            // the file has no DefaultAutoExposure element.
            dyes.Clear();
            string filepath = XML_FILE_PATH.strAppDataXmlfile;
            try
            {
                GXDFile xml = new GXDFile();
                xml.ReadFile(filepath);
                GXDElement root = xml.GetElement("AppData_XML", false);
                if (root == null)
                {
                    throw new GXDException("Invalid configuration file");
                }
                GXDElement node = root.GetElement("Dyes", false);
                if (node == null)
                {
                    throw new GXDException("Invalid configuration file");
                }
                // DefaultAutoExposure is optional and has its own try, so a failure there does not
                // stop the dyes from loading.
                GXDElement anode = node.GetElement("DefaultAutoExposure", false);
                if (anode != null)
                {
                    try
                    {
                        // Read in order; if dTargetInitialLowerIntensity is missing, the upper
                        // value is already stored and the later fields keep their earlier values.
                        AutoExposure.dTargetInitialUpperIntensity = anode.GetAttributeValueAsDouble("dTargetInitialUpperIntensity");
                        AutoExposure.dTargetInitialLowerIntensity = anode.GetAttributeValueAsDouble("dTargetInitialLowerIntensity");
                        AutoExposure.dTargetInitialDesiredIntensity = anode.GetAttributeValueAsDouble("dTargetInitialDesiredIntensity");
                        // The file key is dPassiveReferenceDefaultExposureTime while the field is
                        // dDefaultExposureTime; SaveXMLFile writes it back under that same key.
                        AutoExposure.dDefaultExposureTime = anode.GetAttributeValueAsDouble("dPassiveReferenceDefaultExposureTime");
                    }
                    catch
                    {
                    }
                }
                // Read after the auto-exposure block, so a bad iNumOfDyes still leaves the
                // auto-exposure values loaded while the dye list stays empty.
                int numofdyes = node.GetAttributeValueAsInt("iNumOfDyes");
                for (int i = 0; i < numofdyes; i++)
                {
                    // For i = 0 this is "Dye1".
                    string name = "Dye" + (i + 1).ToString();
                    GXDElement dnode = node.GetElement(name, false);
                    if (dnode != null)
                    {
                        DyeDefinition dye = new DyeDefinition();
                        try
                        {
                            dye.Name = dnode.GetAttributeValueAsString("Name");
                            dye.ReferenceID = dnode.GetAttributeValueAsString("ReferenceID");
                            dye.Barcode = dnode.GetAttributeValueAsString("Barcode");
                            dye.Description = dnode.GetAttributeValueAsString("Description");
                            // Must read "True" or "False"; anything else skips every later field
                            // of this dye, including all wavelengths.
                            dye.CanBeUsedAsPassiveReference = dnode.GetAttributeValueAsBool("bCanBeUsedAsPassiveReference");
                            dye.EmissionWaveLength = dnode.GetAttributeValueAsDouble("EmissionWaveLength");
                            dye.ExcitationWaveLength = dnode.GetAttributeValueAsDouble("ExcitationWaveLength");
                            dye.EmissionFilterWaveBandwidth = dnode.GetAttributeValueAsDouble("EmissionFilterBandwidth");
                            dye.EmissionFilterWaveLength = dnode.GetAttributeValueAsDouble("EmissionFilterWaveLength");
                            dye.ExcitationFilterWaveBandwidth = dnode.GetAttributeValueAsDouble("ExcitationFilterBandwidth");
                            dye.ExcitationFilterWaveLength = dnode.GetAttributeValueAsDouble("ExcitationFilterWaveLength");
                            // ExposureRatio60To20 is optional: a missing or bad value is ignored
                            // here, so the dye keeps all the fields read before it.
                            try
                            {
                                dye.ExposureRatio60To20 = dnode.GetAttributeValueAsDouble("ExposureRatio60To20");
                            }
                            catch (GXDException)
                            {
                            }
                        }
                        catch
                        {
                        }
                        // The dye is added even when only some of its fields were read.
                        dyes.Add(dye);
                    }
                }
            }
            catch
            {
            }
        }

        //#########################################################
        //Load the filter definitions
        //#########################################################
        public void LoadFilterDefinitions()
        {
            // Unlike the other loaders this one reports failure: the outer catch turns any error
            // into one GXDException. Both lists are cleared first, so after a failure they hold
            // whatever was added before the error.
            emissionFilters.Clear();
            excitationFilters.Clear();
            // Read from the system file, not the application-data file.
            string filepath = XML_FILE_PATH.strSystemXmlFile;
            try
            {
                GXDFile sxml = new GXDFile();
                sxml.ReadFile(filepath);
                // The system file must have SysConfig_XML at the top with an Instruments child
                // holding both filter sections.
                GXDElement root = sxml.GetElement("SysConfig_XML", false);
                if (root == null)
                {
                    throw new GXDException("Invalid configuration file");
                }
                GXDElement inode = root.GetElement("Instruments", false);
                if (inode == null)
                {
                    throw new GXDException("Invalid configuration file");
                }
                GXDElement ENode = inode.GetElement("Emission_Filter", false);
                if (ENode == null)
                {
                    throw new GXDException("Invalid configuration file");
                }
                // iNumberOfPositions sets how many EM_Filter numbers are tried; missing numbers
                // are skipped as in the other loaders.
                int numOfFilters = ENode.GetAttributeValueAsInt("iNumberOfPositions");
                for (int i = 0; i < numOfFilters; i++)
                {
                    string name = "EM_Filter" + (i + 1).ToString();
                    GXDElement node = ENode.GetElement(name, false);
                    if (node != null)
                    {
                        // All seven attributes must be present and parse; there is no partial
                        // filter.
                        FilterParameters filter = new FilterParameters(new FilterTypeParameters()
                        {
                            Name = node.GetAttributeValueAsString("Name"),
                            Alias = node.GetAttributeValueAsString("Alias"),
                            Position = node.GetAttributeValueAsInt("Position"),
                            Wavelength = node.GetAttributeValueAsDouble("Wavelength"),
                            Bandwidth = node.GetAttributeValueAsDouble("Bandwidth"),
                            Attenuation = node.GetAttributeValueAsDouble("Attenuation"),
                            UserSelectable = node.GetAttributeValueAsBool("UserSelectable")
                        });
                        // An attribute error above leaves the loop for the outer catch; for
                        // example, if EM_Filter2 lacks Alias, EM_Filter1 stays in the list, the
                        // excitation list stays empty and the method throws.
                        emissionFilters.Add(filter);
                    }
                }

                // Excitation filters are read only after every emission filter loaded.
                GXDElement exitnode = inode.GetElement("Excitation_Filter", false);
                if (exitnode == null)
                {
                    throw new GXDException("Invalid configuration file");
                }
                numOfFilters = exitnode.GetAttributeValueAsInt("iNumberOfPositions");
                for (int i = 0; i < numOfFilters; i++)
                {
                    // For i = 0 this is "EX_Filter1".
                    string name = "EX_Filter" + (i + 1).ToString();
                    GXDElement node = exitnode.GetElement(name, false);
                    if (node != null)
                    {
                        // Same rule as the emission filters: every attribute must be present and
                        // parse.
                        FilterParameters filter = new FilterParameters(new FilterTypeParameters()
                        {
                            Name = node.GetAttributeValueAsString("Name"),
                            Alias = node.GetAttributeValueAsString("Alias"),
                            Position = node.GetAttributeValueAsInt("Position"),
                            Wavelength = node.GetAttributeValueAsDouble("Wavelength"),
                            Bandwidth = node.GetAttributeValueAsDouble("Bandwidth"),
                            Attenuation = node.GetAttributeValueAsDouble("Attenuation"),
                            UserSelectable = node.GetAttributeValueAsBool("UserSelectable")
                        });
                        excitationFilters.Add(filter);
                    }
                }
            }
            catch
            {
                // The original exception is dropped; callers get this text from GXDException's
                // message field.
                throw new GXDException("Failed to read configuration file");
            }
        }

        //#########################################################
        //Save File methods
        //#########################################################
        private bool CreateBackupXMLFile()
        {
            // The backup sits beside the data file with ".bak" appended and overwrites any earlier
            // backup.
            string filepath = XML_FILE_PATH.strAppDataXmlfile;
            try
            {
                string backupfilepath = filepath + ".bak";
                // File.Copy throws when the source does not exist, so a first save with no file
                // returns false and SaveXMLFile asks whether to continue.
                File.Copy(filepath, backupfilepath, true);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks everything first and shows the first error in a message box, then backs up and
        /// rewrites the file. Returns true only when the file was written.
        /// </summary>
        public bool SaveXMLFile()
        {
            //Verify dye/quencher/probes
            //-Dye and Quencher names can not be blank
            //-Dye and Quencher names can not be duplicate
            //-Probe names can not be blank
            //-Probe names can not by duplicate
            //-Probe dye can not be blank
            //-Probe quencher can not be blank
            //-Probes must have valid exposure settings
            if (Dyes != null)
            {
                // Each pair is compared twice, once from each side, so n dyes cost about n squared
                // comparisons plus a fresh array copy on every Dyes read.
                for (int i = 0; i < Dyes.Length; i++)
                {
                    // A dye's blank test runs before its duplicate test; with dyes "", "FAM" and
                    // "fam", the blank-name message appears because index 0 fails first.
                    if (string.IsNullOrEmpty(Dyes[i].Name))
                    {
                        MessageBox.Show("Dye can not have a blank name.", "Error");
                        return false;
                    }
                    for (int inner = 0; inner < Dyes.Length; inner++)
                    {
                        // string.Compare with ignoreCase true makes "FAM" and "fam" duplicates
                        // even though GetDyeByName tells them apart; inner != i keeps a dye from
                        // matching itself.
                        if ((inner != i) && (string.Compare(Dyes[i].Name, Dyes[inner].Name, true) == 0))
                        {
                            MessageBox.Show("Duplicated dye names are not allowed.", "Error");
                            return false;
                        }
                    }
                }
            }
            if (Quenchers != null)
            {
                // Quenchers follow the same two rules: no blank name and no duplicate ignoring
                // case.
                for (int i = 0; i < Quenchers.Length; i++)
                {
                    if (string.IsNullOrEmpty(Quenchers[i].Name))
                    {
                        MessageBox.Show("Quencher can not have a blank name.", "Error");
                        return false;
                    }
                    for (int inner = 0; inner < Quenchers.Length; inner++)
                    {
                        if ((inner != i) && (string.Compare(Quenchers[i].Name, Quenchers[inner].Name, true) == 0))
                        {
                            MessageBox.Show("Duplicated quencher names are not allowed.", "Error");
                            return false;
                        }
                    }
                }
            }
            if (Probes != null)
            {
                // Per probe the checks run in this order: reporter dye found, dye not a passive
                // reference, quencher found, name not blank, exposure valid, name unique; the
                // first failure shows its message and stops the save.
                for (int i = 0; i < Probes.Length; i++)
                {
                    // A probe whose dye or quencher name matches no defined one by exact case is
                    // reported as "blank", even if the name is not empty.
                    DyeDefinition d = GetDyeByName(Probes[i].DyeName);
                    if (d == null)
                    {
                        MessageBox.Show("Probe Type " + Probes[i].Name + " can not have a blank reporter dye.", "Error");
                        return false;
                    }
                    if (d.CanBeUsedAsPassiveReference == true)
                    {
                        MessageBox.Show("Probe Type " + Probes[i].Name + " can not use a passive reference dye as a reporter dye.", "Error");
                        return false;
                    }
                    if (GetQuencherByName(Probes[i].QuencherName) == null)
                    {
                        MessageBox.Show("Probe Type " + Probes[i].Name + " can not have a blank quencher.", "Error");
                        return false;
                    }
                    // This name check comes after the dye and quencher checks, so a probe with no
                    // name and a bad dye reports the dye error with an empty name.
                    if (string.IsNullOrEmpty(Probes[i].Name))
                    {
                        MessageBox.Show("Probe Type can not have a blank name.", "Error");
                        return false;
                    }
                    if (Probes[i].Exposure.IsValid() == false)
                    {
                        MessageBox.Show("Exposure settings of Probe Type " + Probes[i].Name + " are invalid.", "Error");
                        return false;
                    }
                    for (int inner = 0; inner < Probes.Length; inner++)
                    {
                        // Compared ignoring case, as with dyes and quenchers.
                        if ((inner != i) && (string.Compare(Probes[i].Name, Probes[inner].Name, true) == 0))
                        {
                            MessageBox.Show("Duplicated probe type names are not allowed.", "Error");
                            return false;
                        }
                    }
                }
            }

            //Create a backup before writing to file;
            if (CreateBackupXMLFile() == false)
            {
                //Couldn't create a backup of the old file, continue?
                DialogResult result2 = MessageBox.Show("Failed to create backup file.  Do you wish to continue?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Hand);
                // Only an explicit No stops the save; Yes goes on without a backup.
                if (result2 == DialogResult.No)
                {
                    return false;
                }
            }

            string filepath = XML_FILE_PATH.strAppDataXmlfile;
            try
            {
                // A new GXDFile on each save, so the file on disk is read again instead of reusing
                // an earlier load.
                GXDFile xml = new GXDFile();
                // Reading the existing file first keeps sections this class does not manage, such
                // as any other children of AppData_XML, and keeps Info's Created_Date.
                try
                {
                    //Try reading file, if it doesn't exist, this fails and a blank xml file is created
                    xml.ReadFile(filepath);
                }
                catch
                {
                    //File doesn't exist, create a new 
                }
                // If the read failed, this creates a fresh AppData_XML. If the file was read but
                // its top-level element has another name, this adds a second top-level element,
                // WriteFile then fails, and the save ends in the generic error.
                GXDElement root = xml.GetElement("AppData_XML", true);
                if (root == null)
                {
                    throw new GXDException("Failed to create element");
                }
                //-----------------------------------
                //Fill info header
                GXDElement info = root.GetElement("Info", true);
                if (info == null)
                {
                    throw new GXDException("Failed to create element");
                }
                // These Info attributes are overwritten with fixed text on every save, and
                // Doc_Name takes the file name from the path.
                info.SetAttribute("Company", "Pelmemex Corporation", true);
                info.SetAttribute("Doc_Name", Path.GetFileName(filepath), true);
                info.SetAttribute("Purpose", "Application Data Parameters", true);
                // Created_Date and Created_By are set only the first time; every save after that
                // changes only the Modified fields.
                if (info.GetAttribute("Created_Date", false) == null)
                {
                    // DateTime.ToString() uses the current culture, so the text format depends on
                    // the machine that saves.
                    info.SetAttribute("Created_Date", DateTime.Now.ToString(), true);
                    info.SetAttribute("Created_By", "Editor", true);
                }
                // Refreshed on every save, unlike Created_Date.
                info.SetAttribute("Modified_Date", DateTime.Now.ToString(), true);
                info.SetAttribute("Modified_By", "Editor", true);
                // File_Type and Version are fixed strings rewritten on every save.
                info.SetAttribute("File_Type", "DynamicArray_AppData", true);
                info.SetAttribute("Version", "1.0", true);
                info.SetAttribute("Comment", "Start from Dye, Quencher and Probe Type", true);
                //-----------------------------------
                root.RemoveElement("Dyes");

                //Fill dyes
                GXDElement dyeselement = root.GetElement("Dyes", true);
                // The Dyes section was just removed and recreated, so anything it held that is not
                // written below is dropped, and it is now appended after the other children of
                // AppData_XML. Quenchers and ProbeTypes go through the same steps, so these three
                // sections end up last, in that order.
                if (dyeselement == null)
                {
                    throw new GXDException("Failed to create element");
                }
                // Created first in the new section, so DefaultAutoExposure is written before Dye1.
                GXDElement aNode = dyeselement.GetElement("DefaultAutoExposure", true);
                if (aNode == null)
                {
                    throw new GXDException("Failed to create element");
                }
                // Written with the invariant culture so LoadDyeDefinitions, which parses
                // invariantly, reads it back; 0.5 is written "0.5", not "0,5", even on a machine
                // using comma decimals.
                aNode.SetAttribute("dPassiveReferenceDefaultExposureTime", AutoExposure.dDefaultExposureTime.ToString(CultureInfo.InvariantCulture), true);
                aNode.SetAttribute("dTargetInitialUpperIntensity", AutoExposure.dTargetInitialUpperIntensity.ToString(CultureInfo.InvariantCulture), true);
                aNode.SetAttribute("dTargetInitialDesiredIntensity", AutoExposure.dTargetInitialDesiredIntensity.ToString(CultureInfo.InvariantCulture), true);
                aNode.SetAttribute("dTargetInitialLowerIntensity", AutoExposure.dTargetInitialLowerIntensity.ToString(CultureInfo.InvariantCulture), true);
                // The count and the 1-based numbering must agree with the loaders. For example,
                // three dyes give iNumOfDyes=3 and Dye1, Dye2, Dye3.
                dyeselement.SetAttribute("iNumOfDyes", dyes.Count.ToString(), true);
                // dyes.Count above and Dyes.Length here measure the same list, so the count
                // attribute matches the elements written.
                for (int i = 0; i < Dyes.Length; i++)
                {
                    string name = "Dye" + (i + 1).ToString();
                    // The section is new, so each call creates an empty element for
                    // WriteToGXDElement to fill.
                    GXDElement element = dyeselement.GetElement(name, true);
                    Dyes[i].WriteToGXDElement(element);
                }
                //-----------------------------------
                root.RemoveElement("Quenchers");

                //Fill quenchers
                GXDElement quencherselement = root.GetElement("Quenchers", true);
                if (quencherselement == null)
                {
                    throw new GXDException("Failed to create element");
                }
                // For example, three quenchers give iNumOfQuenchers=3 and Quencher1, Quencher2,
                // Quencher3.
                quencherselement.SetAttribute("iNumOfQuenchers", quenchers.Count.ToString(), true);
                for (int i = 0; i < Quenchers.Length; i++)
                {
                    string name = "Quencher" + (i + 1).ToString();
                    GXDElement element = quencherselement.GetElement(name, true);
                    Quenchers[i].WriteToGXDElement(element);
                }
                //-----------------------------------
                root.RemoveElement("ProbeTypes");

                GXDElement probeselement = root.GetElement("ProbeTypes", true);
                if (probeselement == null)
                {
                    throw new GXDException("Failed to create element");
                }
                // The probe count and ProbeType numbering follow the same 1-based rule the loader
                // expects.
                probeselement.SetAttribute("iNumOfProbeTypes", probes.Count.ToString(), true);
                for (int i = 0; i < Probes.Length; i++)
                {
                    string name = "ProbeType" + (i + 1).ToString();
                    GXDElement element = probeselement.GetElement(name, true);
                    Probes[i].WriteToGXDElement(element);
                }
                // Every failure from here on is reported in one generic message; the .bak made
                // above is left in place.
                xml.WriteFile(filepath);
            }
            catch
            {
                // Any exception in the block above, from building the sections or from WriteFile,
                // ends here.
                MessageBox.Show("Error : Failed to save file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // Reached only after WriteFile returned without throwing.
            return true;
        }
    }

    //#########################################################
    //FilterParameters class
    //#########################################################
    public class FilterParameters
    {
        /// <summary>
        /// Wraps one filter's parameters; ToString returns its Name for display in list controls.
        /// </summary>
        public FilterParameters(FilterTypeParameters filter)
        {
            // The loaders create one of these for each EM_Filter or EX_Filter element.
            this.filter = filter;
        }
        private FilterTypeParameters filter;
        public FilterTypeParameters Filter
        {
            // Read-only, so the wrapped parameters are fixed at construction.
            get { return filter; }
        }
        public override string ToString()
        {
            // A list control therefore shows the filter's Name, not its Alias or Position.
            return filter.Name;
        }
    }
}
