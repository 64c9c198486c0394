/*
 * Builds the description of the system camera from the system configuration XML.
 * RetrieveSystemCameraInfo asks the SystemConfigManager singleton for each attribute of the Camera
 * element in a fixed order and stores the values in this class and in fields used from CameraBase.
 * It fills in sensor identity, ready temperature, readout rotation and flips, active area, sensor
 * size, defective pixels, pixel resolution, format and per-amplifier offset and gain. Sensor size
 * is read before the defective-pixel list because ParseDefectivePixels needs it for its wildcards.
 * A flag caches a complete load, so later calls return at once until ForceRetrieveSystemCameraInfo
 * clears it. One shared instance comes from GetSingleton, and ReleaseSingleton drops it.
 */
using System;
using System.Drawing;
using Pelmemex.VelnoRia.DataModel.Images;

namespace Pelmemex.VelnoRia.Systems
{
	/// <summary>
	/// Camera settings loaded from configuration. GetSingleton creates the instance without reading
	/// anything, so RetrieveSystemCameraInfo must succeed before its values mean anything.
	/// </summary>
	[Serializable]
	public class SystemCamera : CameraBase
    {
        /// <summary>
        /// ToString of each member is the XML element name used as a lookup key. AmplifierParams is
        /// used only with a 1-based index suffix, such as AmplifierParams1.
        /// </summary>
        [Serializable]
        public enum eSystemCamera_XMLElements
        {
            Camera,
            AmplifierParams
        }

        /// <summary>
        /// ToString of each member is the exact attribute name looked up in the configuration, so
        /// renaming a member changes which attribute is read.
        /// </summary>
        [Serializable]
        public enum eSystemCamera_XMLAttributes
        {
            ManufactureName, ModelName, SerialNo,
            CCDReadyTemerature, CCDReadyTemeratureTolerance,
            PixelResolutionX, PixelResolutionY, PixelResolutionUnit,
            DefectivePixels,
            ElementSizeInBytes,
            BitsPerColorPlane, ColorFormat,
            Size_X, Size_Y,
            ActiveAreaPoint0_X, ActiveAreaPoint0_Y, ActiveAreaWidth, ActiveAreaHeight,
            ImageRotationRelatedToChipDefinition,
            NumberOfXAmplifier, NumberOfYAmplifier,
            iAmplifierXIndex, iAmplifierYIndex, dOffset, dGain,
            // Readout parameters
            ReadoutRotation, ReadoutXFlip, ReadoutYFlip,
        }
        /// <summary>
        /// After any retrieve that gets past this step, the value is never above 0. A missing or
        /// positive value becomes -20.0, while 0 and negative values are kept.
        /// </summary>
        private double m_dCCDReadyTemerature;
        public double CCDReadyTemerature{ get{return m_dCCDReadyTemerature;}}

        /// <summary>
        /// Falls back to 0.25 when the attribute is missing; no range check is applied.
        /// </summary>
        private double m_dCCDReadyTemeratureTolerance;
        public double CCDReadyTemeratureTolerance{ get{return m_dCCDReadyTemeratureTolerance;}}

        /// <summary>
        /// 0, 90, 180, 270 - rotation indepedant of image flip
        /// Image will be rotated clockwise (if it doesn't violate flip).
        /// </summary>
        private int m_nReadoutRotation;
        /// <summary>
        /// Defaults to 90 when the attribute is missing. Because C# % keeps the sign, a configured
        /// -90 survives both the %= 360 and the multiple-of-90 check, so negative multiples are
        /// possible too.
        /// </summary>
        public int ReadoutRotation { get { return m_nReadoutRotation; } }

        /// <summary>
        /// X Mirroring. true by default. Applies mirroring to the image after rotation with the
        /// following rule: If ReadoutRotation is 0 or 180 then the axis of symmetry is internal.
        /// If ReadoutRotation is 90 or 270 then the rotated image must be rotated back to the original
        /// (ReadoutRotaton -90 or +90 degrees) and then mirroring of the original image is applied
        /// and then the image is rotated back.
        /// </summary>
        private bool m_bReadoutXFlip;
        /// <summary>
        /// Set to true when the attribute is missing from the configuration.
        /// </summary>
        public bool ReadoutXFlip { get { return m_bReadoutXFlip; } }

        /// <summary>
        /// Y Mirroring. false by default. 
        /// <see cref="ReadoutXFlip"/>
        /// </summary>
        private bool m_bReadoutYFlip;
        /// <summary>
        /// Set to false when the attribute is missing from the configuration.
        /// </summary>
        public bool ReadoutYFlip { get { return m_bReadoutYFlip; } }

        /// <summary>
        /// Becomes true only at the very end of a retrieve in which every required attribute was
        /// read. Any early return leaves it false, so the next call reads everything again.
        /// </summary>
        private bool CameraInfoRetrieved = false;

        /// <summary>
        /// Turns a list of semicolon-separated entries such as "(5,7);(2:4, *)" into
        /// DefectiveAreas. Each entry holds two comma-separated fields, and each field is '*', a
        /// single integer, or a range "a:b", where a may be 'start' or empty and b may be 'end' or
        /// empty. Ranges are inclusive. The first malformed entry throws ArgumentException. The
        /// list has already been cleared, so entries before the bad one stay in it. Indexes are not
        /// checked against the sensor size.
        /// </summary>
        private void ParseDefectivePixels(string s, int ccdWidth, int ccdHeight)
        {
            // Remove previously parsed pixels
            this.DefectiveAreas.Clear();

            // An empty or whitespace-only string produces only blank pieces, which are skipped, so
            // DefectiveAreas ends up empty.
            string[] pixels = s.Split(';');
            foreach (string p in pixels)
            {
                string pixel = p.Trim();
                if (pixel.Length > 0)
                {
                    // The first opening bracket of any kind and the last closing bracket of any
                    // kind are used, so "(3,4]" is accepted and text outside the brackets is
                    // ignored.
                    int l = pixel.IndexOfAny(new char[]{'(','[','{'});
                    int r = pixel.LastIndexOfAny(new char[]{')',']','}'});
                    // r - l < 4 rejects entries with fewer than three characters inside the
                    // brackets. For example "(3,4)" gives l=0 and r=4 and passes, while "(3,)"
                    // gives r=3 and throws.
                    if (l < 0 ||
                        r < 0 ||
                        r - l < 4)
                    {
                        throw new ArgumentException(string.Format("Invalid defective pixel format in {0}. Missing {{}} or () brackets",
                            pixel));
                    }

                    // The text between the brackets must split into exactly two fields, so
                    // "(1,2,3)" throws.
                    string[] indexes = pixel.Substring(l + 1, r - l-1).Split(',');
                    if (indexes.Length != 2)
                    {
                        throw new ArgumentException(string.Format("Invalid defective pixel format in {0}. Missing comma between row and column indexes",
                            pixel));
                    }

                    string rowStr = indexes[0].Trim();
                    string colStr = indexes[1].Trim();

                    // Some may be in form of (col, row). Refer to DY2 specification
                    if (!rowStr.Contains(":"))
                    {
                        // The swap happens whenever the first field has no ':'. Plain pairs are
                        // therefore read as column then row: "(5,7)" gives column 5, row 7.
                        // "(3,*)" swaps to all rows of column 3, and "(9, 2:4)" swaps to rows 2..4
                        // of column 9. "(2:4, 9)" is not swapped and gives the same rows and
                        // column.
                        string tmp = rowStr;
                        rowStr = colStr;
                        colStr = tmp;
                    }

                    int startRow, endRow;
                    int startCol, endCol;

                    // "*" covers the whole span, from 0 to ccdHeight - 1 inclusive.
                    if (rowStr == "*")
                    {
                        // With ccdHeight 0 this gives 0..-1, which the start > end check below
                        // rejects.
                        startRow = 0;
                        endRow = ccdHeight-1;
                    }
                    else if (rowStr.Contains(":"))
                    {
                        // Splits at the first ':' only. A second colon stays in the end text and
                        // fails the numeric parse.
                        int semicolonIdx = rowStr.IndexOf(':');
                        string startStr = rowStr.Substring(0, semicolonIdx).Trim();
                        string endStr = rowStr.Substring(semicolonIdx + 1).Trim();

                        // 'start' is matched case-insensitively and, like an empty start, means
                        // row 0. For example "10:" gives rows 10 through ccdHeight - 1.
                        if (string.Compare(startStr, "start", true) == 0)
                            startRow = 0;
                        else if (startStr.Length > 0)
                        {
                            if (!int.TryParse(startStr, out startRow))
                            {
                                throw new ArgumentException(string.Format("Invalid defective pixel format in {0}. Start row index is not in a numerical format",
                                    pixel));
                            }
                        }
                        else
                            startRow = 0;

                        // 'end' (any case) or an empty end means the last row, ccdHeight - 1.
                        if (string.Compare(endStr, "end", true) == 0)
                            endRow = ccdHeight - 1;
                        else if (endStr.Length > 0)
                        {
                            if (!int.TryParse(endStr, out endRow))
                            {
                                throw new ArgumentException(string.Format("Invalid defective pixel format in {0}. End row index is not in a numerical format",
                                    pixel));
                            }
                        }
                        else
                            endRow = ccdHeight - 1;

                    }
                    else if (!int.TryParse(rowStr, out startRow)) // single value
                    {
                        // A single number covers exactly one row: TryParse fills startRow and
                        // endRow copies it.
                        throw new ArgumentException(string.Format("Invalid defective pixel format in {0}. Row index is not in a numerical format",
                            pixel));
                    }
                    else
                        endRow = startRow;

                    // The column field follows the same rules, with ccdWidth - 1 as the last
                    // index.
                    if (colStr == "*")
                    {
                        startCol = 0;
                        endCol = ccdWidth - 1;
                    }
                    else if (colStr.Contains(":"))
                    {
                        // Same start/end handling as for rows, with 'end' or an empty end mapping
                        // to ccdWidth - 1.
                        int semicolonIdx = colStr.IndexOf(':');
                        string startStr = colStr.Substring(0, semicolonIdx).Trim();
                        string endStr = colStr.Substring(semicolonIdx + 1).Trim();

                        if (string.Compare(startStr, "start", true) == 0)
                            startCol = 0;
                        else if( startStr.Length > 0 )
                        {
                            if (!int.TryParse(startStr, out startCol))
                            {
                                throw new ArgumentException(string.Format("Invalid defective pixel format in {0}. Start column index is not in a numerical format",
                                    pixel));
                            }
                        }
                        else
                            startCol = 0;

                        if (string.Compare(endStr, "end", true) == 0)
                            endCol = ccdWidth - 1;
                        else if (endStr.Length > 0)
                        {
                            if (!int.TryParse(endStr, out endCol))
                            {
                                throw new ArgumentException(string.Format("Invalid defective pixel format in {0}. End column index is not in a numerical format",
                                    pixel));
                            }
                        }
                        else
                            endCol = ccdWidth - 1;

                    }
                    else if (!int.TryParse(colStr, out startCol)) // single value
                    {
                        // A single column number sets both startCol and endCol.
                        throw new ArgumentException(string.Format("Invalid defective pixel format in {0}. Column index is not in a numerical format",
                            pixel));
                    }
                    else
                        endCol = startCol;

                    // Rejects reversed ranges such as "(5:2, 0)". Negative numbers still pass as
                    // long as start is not greater than end.
                    if (startCol > endCol||startRow > endRow)
                    {
						throw new ArgumentException(string.Format("Invalid defective pixel format in {0}. Start indexes area greater than end indexes",
                            pixel));

                    }
                    // A range that collapses to one cell, such as "(3:3, 4)", is stored as a
                    // single pixel rather than a one-cell rectangle.
                    if (startCol == endCol && startRow == endRow)
                    {
                        // defective pixel
                        DefectivePixelInfo dpInfo = new DefectivePixelInfo();
                        // X holds the column and Y holds the row.
                        dpInfo.X = startCol;
                        dpInfo.Y = startRow;

                        this.DefectiveAreas.Add(dpInfo);
                    }
                    else
                    {
                        // defective rectangle
                        DefectiveRectangleInfo drInfo = new DefectiveRectangleInfo();
                        // EndX and EndY hold inclusive last indexes. On a sensor 1024 wide, "(*,
                        // 3)" after the swap becomes column 3 over all rows, while "(3:3, *)"
                        // gives X=0, EndX=1023, Y=3, EndY=3.
                        drInfo.X = startCol;
                        drInfo.Y = startRow;
                        drInfo.EndX = endCol;
                        drInfo.EndY = endRow;
                        this.DefectiveAreas.Add(drInfo);
                    }

                }
            }
        }

        /// <summary>
        /// Resets the active area to start at the origin and span the full width and height of
        /// size.
        /// </summary>
        public void SetToFullSize()
        {
            this.m_ActiveArea.X = 0;
            this.m_ActiveArea.Y = 0;
            this.m_ActiveArea.Width = this.size.Width;
            this.m_ActiveArea.Height = this.size.Height;
        }

        /// <summary>
        /// Overwrites the active area with no check against the sensor size. A forced retrieve
        /// replaces it with the configured area, while a non-forced retrieve after a complete load
        /// returns early and keeps it.
        /// </summary>
        public void SetSize(int x, int y, int wd, int ht)
        {
            this.m_ActiveArea.X = x;
            this.m_ActiveArea.Y = y;
            this.m_ActiveArea.Width = wd;
            this.m_ActiveArea.Height = ht;
        }

        /// <summary>
        /// Clearing the flag makes every attribute be read again. If that read fails partway, the
        /// flag stays false and fields read before the failure already hold the new values.
        /// </summary>
        public bool ForceRetrieveSystemCameraInfo()
        {
            CameraInfoRetrieved = false;
            return RetrieveSystemCameraInfo();
        }

        /// <summary>
        /// Returns true at once when a previous call completed. Otherwise it reads attributes in
        /// order, and any required attribute that is missing is logged and causes a return of false
        /// at that point. Fields already assigned keep their new values, and later attributes keep
        /// their old ones.
        /// </summary>
        public bool RetrieveSystemCameraInfo()
        {
            if (CameraInfoRetrieved)
            {
                return true;
            }

            // All lookups below go through this one configuration manager instance.
            SystemConfigManager sysConfigMngr = SystemConfigManager.GetSingleton();

            // Manufacturer, model and serial number are required; a missing one stops the load.
            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                         eSystemCamera_XMLAttributes.ManufactureName.ToString(), ref this.m_ManufactureName))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.ManufactureName.ToString());
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.ModelName.ToString(), ref this.m_ModelName))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.ModelName.ToString());
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.SerialNo.ToString(), ref this.m_SerialNo))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR,
                             @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" +
                             eSystemCamera_XMLAttributes.SerialNo.ToString());
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.CCDReadyTemerature.ToString(), 
                                 ref this.m_dCCDReadyTemerature))
            {
                // A missing ready temperature is logged but is not fatal and falls back to -20.0.
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.CCDReadyTemerature.ToString());
                this.m_dCCDReadyTemerature = -20.0;
            }
            // A positive value, for example 5, is replaced by -20.0, so a configured 0 is the
            // highest value kept.
            if (this.m_dCCDReadyTemerature > 0)
            {
                this.m_dCCDReadyTemerature = -20.0;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.CCDReadyTemeratureTolerance.ToString(), 
                                 ref this.m_dCCDReadyTemeratureTolerance))
            {
                // A missing tolerance is logged, not fatal, and falls back to 0.25.
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.CCDReadyTemeratureTolerance.ToString());
                this.m_dCCDReadyTemeratureTolerance = 0.25;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                eSystemCamera_XMLAttributes.ReadoutRotation.ToString(),
                ref this.m_nReadoutRotation))
            {
                // A missing rotation falls back to 90 without being logged.
                m_nReadoutRotation = 90;
            }

            // Folds values into one turn: 450 becomes 90 and 360 becomes 0, while -90 stays -90.
            m_nReadoutRotation %= 360;

            // A value such as 45 is logged and ends the load with false, so the flip settings and
            // everything after them are not read in that call.
            if (m_nReadoutRotation % 90 != 0)
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR,
                    @"Fails to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" +
                    eSystemCamera_XMLAttributes.ReadoutRotation.ToString() + " (Wrong Rotation)");
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                eSystemCamera_XMLAttributes.ReadoutXFlip.ToString(), ref this.m_bReadoutXFlip))
            {
                // The flip attributes are optional; a missing one takes its default silently.
                this.m_bReadoutXFlip = true;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                eSystemCamera_XMLAttributes.ReadoutYFlip.ToString(), ref this.m_bReadoutYFlip))
            {
                this.m_bReadoutYFlip = false;
            }

            int pt0_x, pt0_y, activeArea_width, activeArea_height;
            // The locals start at zero because C# requires a variable passed by ref to be
            // definitely assigned first.
            pt0_x = pt0_y = activeArea_width = activeArea_height = 0;

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.ActiveAreaPoint0_X.ToString(), ref pt0_x))
            {
                // All four active-area values are required. The area is only replaced once all
                // four are read, so a failure here keeps the previous rectangle.
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.ActiveAreaPoint0_X.ToString());// Critical error
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.ActiveAreaPoint0_Y.ToString(), ref pt0_y))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.ActiveAreaPoint0_Y.ToString());// Critical error
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.ActiveAreaWidth.ToString(), ref activeArea_width))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.ActiveAreaWidth.ToString());// Critical error
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.ActiveAreaHeight.ToString(), ref activeArea_height))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.ActiveAreaHeight.ToString());// Critical error
                return false;
            }

            // Replaces any area set earlier through SetSize or SetToFullSize with the configured
            // rectangle.
            this.m_ActiveArea = new Rectangle(pt0_x,pt0_y,activeArea_width,activeArea_height);

            int img_size_x,img_size_y;
            img_size_x =img_size_y = 0;

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.Size_X.ToString(), ref img_size_x))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.Size_X.ToString());// Critical error
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.Size_Y.ToString(), ref img_size_y))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.Size_Y.ToString());// Critical error
                return false;
            }

            // Must come before the defective-pixel parse, which takes its width and height for
            // '*', 'end' and empty range ends.
            this.m_size = new Size(img_size_x, img_size_y);
            // Starts empty so it can be passed by ref. If the lookup succeeds with an empty value,
            // the parse yields an empty defect list.
            string defectivePixels = "";

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.DefectivePixels.ToString(), ref defectivePixels))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.DefectivePixels.ToString());// Critical error
                return false;
            }

            // Parse the defective pixels
            try
            {
                // Parse failures surface as exceptions rather than a bool, so they are caught here
                // to keep this method's true/false contract.
                ParseDefectivePixels(defectivePixels, m_size.Width, m_size.Height);
            }
            catch (Exception ex)
            {
                // This failure is written to Logger rather than through ErrorHandlingManager.
                // DefectiveAreas may hold the entries parsed before the bad one.
                Logger.Log.AppendError("Unable to parse defective pixels - " + ex.Message);
                return false;
            }

            // Both resolution components and the unit are required. The unit text is converted
            // only after it has been read successfully.
            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.PixelResolutionX.ToString(), ref this.m_PixelResolution.X))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.PixelResolutionX.ToString());// Critical error
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.PixelResolutionY.ToString(), ref this.m_PixelResolution.Y))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.PixelResolutionY.ToString());// Critical error
                return false;
            }

            string pixelResUnit = "";
            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.PixelResolutionUnit.ToString(), ref pixelResUnit))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.PixelResolutionUnit.ToString());// Critical error
                return false;
            }
            this.m_PixelResolution.Unit = ConvertTOPixelResolutionUnit(pixelResUnit);

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.ElementSizeInBytes.ToString(), ref this.m_ElementSizeInbytes))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.ElementSizeInBytes.ToString());// Critical error
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.BitsPerColorPlane.ToString(), ref this.m_BitsPerColorPlane))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.BitsPerColorPlane.ToString());// Critical error
                return false;
            }

            string colorFormat = pixelResUnit;
            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.ColorFormat.ToString(), ref colorFormat))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.ColorFormat.ToString());// Critical error
                return false;
            }
            m_ColorFormat = ConvertToColorFormat(colorFormat);

            // From here on, every value, including the amplifier counts and each amplifier's
            // settings, is required.
            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.ImageRotationRelatedToChipDefinition.ToString(), ref this.m_ImageRotationRelatedToChipDefinition))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.ImageRotationRelatedToChipDefinition.ToString());// Critical error
                return false;
            }
            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.NumberOfXAmplifier.ToString(), ref this.m_NumberOfXAmplifier))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.NumberOfXAmplifier.ToString());// Critical error
                return false;
            }

            if (!sysConfigMngr.GetAttributeValue(eSystemCamera_XMLElements.Camera.ToString(),
                                 eSystemCamera_XMLAttributes.NumberOfYAmplifier.ToString(), ref this.m_NumberOfYAmplifier))
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + eSystemCamera_XMLElements.Camera.ToString() + "->" + eSystemCamera_XMLAttributes.NumberOfYAmplifier.ToString());// Critical error
                return false;
            }
            // The amplifier grid is X count times Y count. For example 2 and 2 give four entries,
            // read from AmplifierParams1 to AmplifierParams4. A product of 0 gives an empty array
            // and the loop is skipped.
            int numberOfAmplifier = m_NumberOfYAmplifier * m_NumberOfXAmplifier;

            // The array is replaced before its entries are read, so a failure inside the loop
            // leaves a partly filled array.
            m_AmplifierParamsArray = new _AmplifierParams[numberOfAmplifier];

            for (int i = 0; i < numberOfAmplifier; i++)
            {
                // Element names are 1-based while the array is 0-based: index i reads
                // AmplifierParams(i+1).
                string strAmplifierParamsElement_XML_ = eSystemCamera_XMLElements.AmplifierParams.ToString() + (i + 1).ToString();
                // Each amplifier needs its X index, Y index, offset and gain; the first missing
                // attribute ends the load.
                if (!sysConfigMngr.GetAttributeValue(strAmplifierParamsElement_XML_,
                                      eSystemCamera_XMLAttributes.iAmplifierXIndex.ToString(), 
                                      ref m_AmplifierParamsArray[i].iAmplifierXIndex))
                {
                    Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + strAmplifierParamsElement_XML_ + "->" + eSystemCamera_XMLAttributes.iAmplifierXIndex.ToString());// Critical error
                    return false;
                }
                if (!sysConfigMngr.GetAttributeValue(strAmplifierParamsElement_XML_,
                                      eSystemCamera_XMLAttributes.iAmplifierYIndex.ToString(), 
                                      ref m_AmplifierParamsArray[i].iAmplifierYIndex))
                {
                    Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + strAmplifierParamsElement_XML_ + "->" + eSystemCamera_XMLAttributes.iAmplifierYIndex.ToString());// Critical error
                    return false;
                }
                if (!sysConfigMngr.GetAttributeValue(strAmplifierParamsElement_XML_,
                                      eSystemCamera_XMLAttributes.dOffset.ToString(), ref m_AmplifierParamsArray[i].dOffset))
                {
                    Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + strAmplifierParamsElement_XML_ + "->" + eSystemCamera_XMLAttributes.dOffset.ToString());// Critical error
                    return false;
                }
                if (!sysConfigMngr.GetAttributeValue(strAmplifierParamsElement_XML_,
                                      eSystemCamera_XMLAttributes.dGain.ToString(), ref m_AmplifierParamsArray[i].dGain))
                {
                    Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(ErrorHandle.eAcqERROR.ACQ_READ_SYSTEM_CONFIG_XML_ERR, @"Failed to retrieve System Camera Configuratin: " + strAmplifierParamsElement_XML_ + "->" + eSystemCamera_XMLAttributes.dGain.ToString());// Critical error
                    return false;
                }
            }

            // Reached only when every required attribute was read and the defect list parsed, so
            // later non-forced calls skip all reading.
            CameraInfoRetrieved = true;
            return true;
        }

        /// <summary>
        /// Guards creation and release of the shared instance.
        /// </summary>
        private static object syncLock = new object();
        /// <summary>
        /// Held as object and cast back to SystemCamera when returned.
        /// </summary>
        private static object instance;

        /// <summary>
        /// Double-checked creation: the unlocked null test avoids taking the lock once an instance
        /// exists, and the second test inside the lock stops two threads that both saw null from
        /// each creating one. The new instance holds no configuration until
        /// RetrieveSystemCameraInfo is called on it.
        /// </summary>
        static public SystemCamera GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new SystemCamera();
                    }
                }
            }
            return (SystemCamera)instance;
        }

        /// <summary>
        /// Only clears the shared reference. Callers still holding the old object keep using it,
        /// and the next GetSingleton builds a fresh instance whose flag is false, so the
        /// configuration is read again on its first retrieve.
        /// </summary>
        static public void ReleaseSingleton()
        {
            lock (syncLock)
            {
                SystemCamera.instance = null;
            }
        }
    }
}
