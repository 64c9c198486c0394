/*
 * Runs an integer-keyed state machine whose allowed transitions are loaded from an XML table and
 * whose actions are delegates looked up by ID. RegisterTransitionTable must run first: it fills
 * m_SM_Rules with source, target and action triples and sets the simulation mode. Each SetState or
 * Transit call searches the rules for the pair of current state and requested state. On a match,
 * CheckStateMachineRule records the rule index, SetState stores the new state and the two
 * parameter objects, and Dispatch invokes the action whose ID is in that rule, taken from the real
 * or the simulated delegate table. An unmatched pair moves the machine to ERROR and returns -1.
 * This class never fills m_FucMapping, m_FucMapping_Simulation or NumOfInternalMapping, and its
 * RegisterMappingFunction and RegisterStateFunction do nothing.
 */
using Pelmemex.VelnoRia.Common;
using System;
using System.Linq;
using System.Xml;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Logging;


namespace Pelmemex.VelnoRia.Components
{
    /// <summary>
    /// CStateMachineBase is a base for derived, and param classes for implementing Stage Machine transistion.
    /// Unlike CStateMachineBase is a base class for all State Mahine based driver such as CLampStateMachine.
    /// </summary>
    /// 
    public abstract class CStateMachineBase : Log
    {
        #region m_SM_Rule
        /// <summary>
        /// One allowed transition: moving from iSourceSM to iTargetSM runs the action whose ID is
        /// iFunMapID. The three values come straight from the Source, Target and Action elements of
        /// one Transition in the table.
        /// </summary>
        public struct SM_RULE
        {
            public Int32 iSourceSM;
            public Int32 iTargetSM;
            public Int32 iFunMapID;
        };
        #endregion

        #region FUNCTION_MAPPING
        //---------------------------------------------------------------------
        public struct FUNCTION_MAPPING
        {
            /// <summary>
            /// Compared against SM_RULE.iFunMapID by CallMappedFunction; the first entry with an
            /// equal ID is used.
            /// </summary>
            public Int32 iFM_ID;
            public FunctionDelegate funDelegate;
        };
        #endregion

        #region FunctionDelegate
        //---------------------------------------------------------------------
        public delegate Int32 FunctionDelegate(object Obj1, object Obj2);
        //FunctionDelegate = new FunctionDelegate(<class object name>.<function>);
        #endregion

        #region m_eSimulationMode
        private eSimulationMode m_eSimulationMode;
        /// <summary>
        /// Set from the table's SimulationMode element by RegisterTransitionTable and read on every
        /// dispatch to choose between the real and the simulated delegate table.
        /// </summary>
        public eSimulationMode SimulationMode
        {
            get { return (m_eSimulationMode); }
            set { this.m_eSimulationMode = value; }
        }
        #endregion

        #region Public Global Variables
        // --------------------------------------------------------------------
        protected Int32 m_iNumOfSMRules = 0;
        protected bool m_iIsFunctionMapped = false;
        /// <summary>
        /// Index into m_SM_Rules of the rule that CheckStateMachineRule last matched. Dispatch
        /// reads it, so a rule check must come before each dispatch for the right action to run.
        /// </summary>
        protected Int32 m_iDispatchIdx = 0;
        //--------------------------------------------------------------------
        private String m_strTableName;
        /// <summary>
        /// The integer state that rules are matched against. CurrentState mirrors it as a
        /// STATE_NAME, but setting CurrentState directly does not change this field or the rule
        /// matching.
        /// </summary>
        private Int32 m_SM_State = 0;
        //--------------------------------------------------------------------

        public STATE_NAME CurrentState
        {
            get { return m_CurrentState; }
            set { m_CurrentState = value; }
        }


        STATE_NAME m_CurrentState;

        //--------------------------------------------------------------------
        eAcqERROR m_iErrorID;
        public eAcqERROR Error_ID
        {
            get { return m_iErrorID ; }
            set { m_iErrorID = value ; }
        }

        private String m_StrErrorString;
        public String Error_Msg
        {
            get { return m_StrErrorString; }
            set { m_StrErrorString = value; }
        }
        //--------------------------------------------------------------------
        object m_ParamObj1;
        public object ParamObj1
        {
            get { return m_ParamObj1 ; }
            set { m_ParamObj1 = value ; }
        }

        object m_ParamObj2;
        public object ParamObj2
        {
            get { return m_ParamObj2; }
            set { m_ParamObj2 = value; }
        }
        //--------------------------------------------------------------------
        protected FUNCTION_MAPPING[] m_FucMapping;
        /// <summary>
        /// Read at the same index j as the matching entry in m_FucMapping, so the two arrays must
        /// line up entry for entry. Only the real table's IDs are searched.
        /// </summary>
        protected FUNCTION_MAPPING[] m_FucMapping_Simulation;
        protected SM_RULE[] m_SM_Rules;

        //--------------------------------------------------------------------
        //This is internal count.
        #region m_iNumOfInternalMapping
        Int32 m_iNumOfInternalMapping = 0;
        /// <summary>
        /// Bounds the search in CallMappedFunction. It must not exceed the length of either mapping
        /// array, and while it is 0 every dispatch throws.
        /// </summary>
        public Int32 NumOfInternalMapping
        {
            get { return m_iNumOfInternalMapping; }
            set { m_iNumOfInternalMapping = value; }
        }
        #endregion
        #endregion

        //--------------------------------------------------------------------
        //<< Define Public Functions. >>
        #region virtualCheckStateMahineRule()
        protected virtual bool CheckStateMachineRule(Int32 iState)
        {
            bool bWasItFind = false ;
            Int32 i;

            // Linear scan in table order, and the first rule matching both source and target wins.
            // Example: with rules (0→1, action 5) and then (0→1, action 7), a move from 0 to 1
            // always runs action 5.
            for (i = 0; i < m_iNumOfSMRules; i++)
            {
                if (m_SM_Rules[i].iSourceSM == this.GetState() && m_SM_Rules[i].iTargetSM == iState)
                {
                    bWasItFind = true;
                    m_iDispatchIdx = i;
                    break;
                }
            }
            return (bWasItFind);
        }
        #endregion

        #region CallMappedFunction()
        /// <summary>
        /// When internal mapping succeeds, dispatch the Function.
        /// </summary>
        /// <param name="iMapID"></param>
        /// <returns></returns>
        private int CallMappedFunction (int iMapID)
        {
            int j;

            // Looks for the first entry whose ID equals iMapID. In simulated mode the delegate is
            // taken from the same index of the simulation table, not looked up by its own ID.
            for (j = 0; j < m_iNumOfInternalMapping; j++)
            {
                if (iMapID == m_FucMapping[j].iFM_ID)
                {
                    if (this.SimulationMode == eSimulationMode.SIMULATED_MODE)
                    {
                        return (m_FucMapping_Simulation[j].funDelegate(this.ParamObj1, this.ParamObj2));
                    }
                    else
                    {
                        return (m_FucMapping[j].funDelegate(this.ParamObj1, this.ParamObj2));
                    }
                }
            }

            // Reached when no entry matches, including when NumOfInternalMapping is 0. The
            // exception leaves SetState after the state and parameters have already been changed.
            string strError = "The Action (Function ID = " + iMapID.ToString() + ") is not regitered. \n" +
                       "Please check the State Machine Transistion XML file. \n" + m_strTableName;
            throw new InvalidOperationException(strError);
        }
        #endregion

        #region virtual Dispatch()
        protected virtual Int32 Dispatch(Int32 iState)
        {
            string strTemp = "[State " + iState.ToString();
            // Uses the rule that the preceding CheckStateMachineRule selected; iState only labels
            // the log line.
            Int32 iResult = CallMappedFunction(m_SM_Rules[m_iDispatchIdx].iFunMapID);

            // Only a result of -1 is logged. Any other value is returned to the SetState caller
            // without a log entry.
            if (iResult == -1)
            {
                strTemp = strTemp + "] Function ID: " + m_SM_Rules[m_iDispatchIdx].iFunMapID.ToString() + " dispatched: Result = " + iResult.ToString();
                LogBase.WriteLine(strTemp);
            }

            return (iResult);
        }
        #endregion

        #region RegisterTransitionTable()
        //--------------------------------------------------------------------
        public virtual Int32 RegisterTransitionTable(String strTableName)
        {
            int i, iNumberOfSM;
            XmlTextReader xmlReader;

            xmlReader = CXMLParser.GetXmlTextReaderFromXMXorXMLFile(strTableName);
            // A reader in the Error read state is rejected before any element is read.
            if (xmlReader.ReadState == ReadState.Error)
            {
                throw new InvalidOperationException("Failed to open " + strTableName);
            }

            // Elements are expected in exactly this order. ReadStartElement throws an XmlException
            // when the next element has another name. The Info header values are read and thrown
            // away.
            xmlReader.ReadStartElement("StateMachine_XML"); 
            xmlReader.ReadStartElement("Info");
            xmlReader.ReadStartElement("Company");
            xmlReader.ReadString();
            xmlReader.ReadEndElement();
            xmlReader.ReadStartElement("Doc_Name");
            xmlReader.ReadString();
            xmlReader.ReadEndElement();
            xmlReader.ReadStartElement("Purpose");
            xmlReader.ReadString();
            xmlReader.ReadEndElement();
            xmlReader.ReadStartElement("Created_Date");
            xmlReader.ReadString();
            xmlReader.ReadEndElement();
            xmlReader.ReadStartElement("Created_By");
            xmlReader.ReadString();
            xmlReader.ReadEndElement();
            xmlReader.ReadStartElement("Modified_Date");
            xmlReader.ReadString();
            xmlReader.ReadEndElement();
            xmlReader.ReadStartElement("Modified_By");
            xmlReader.ReadString();
            xmlReader.ReadEndElement();
            xmlReader.ReadEndElement();

            xmlReader.ReadStartElement("StateMachineTransition");
            xmlReader.ReadStartElement("SimulationMode");
            // The parsed integer is cast to eSimulationMode without a range check. Any value other
            // than SIMULATED_MODE makes CallMappedFunction use the real table.
            int iMode = Int32.Parse(xmlReader.ReadString());
            this.SimulationMode = (eSimulationMode)iMode;
            xmlReader.ReadEndElement();
            //<SimulationMode>0</SimulationMode>

            xmlReader.ReadStartElement("NumberOfTransitionRules");
            iNumberOfSM = Int32.Parse(xmlReader.ReadString());
            xmlReader.ReadEndElement();

            // A zero or negative count is rejected. A count larger than the number of Transition
            // elements fails later, when ReadStartElement("Transition") meets the closing tag
            // instead.
            if (iNumberOfSM < 1)
            {
                throw new InvalidOperationException
                (
                    "Failed to import transisiton rules. \n" +
                       "Please check the State Machine Transistion XML file,"
                );
            }
            //-----------------------------------------
            //Define Transition Rules
            //-----------------------------------------
            m_SM_Rules = new SM_RULE[iNumberOfSM];
            // Example: a count of 2 with Transitions (Source 0, Target 1, Action 3) and (1, 0, 4)
            // gives m_SM_Rules[0] = {0, 1, 3} and m_SM_Rules[1] = {1, 0, 4}.
            for (i = 0; i < iNumberOfSM; i++)
            {
                xmlReader.ReadStartElement("Transition");
                    xmlReader.ReadStartElement("Source");
                    m_SM_Rules[i].iSourceSM = Int32.Parse(xmlReader.ReadString());
                    xmlReader.ReadEndElement();

                    xmlReader.ReadStartElement("Target");
                    m_SM_Rules[i].iTargetSM = Int32.Parse(xmlReader.ReadString());
                    xmlReader.ReadEndElement();

                    xmlReader.ReadStartElement("Action");
                    m_SM_Rules[i].iFunMapID = Int32.Parse(xmlReader.ReadString());
                    xmlReader.ReadEndElement();
                xmlReader.ReadEndElement(); //Transition
            }
            xmlReader.ReadEndElement(); //StateMachineTransition
            //-----------------------------------------

            xmlReader.ReadEndElement(); //StateMachine_XML
            //-----------------------------------------
            m_iNumOfSMRules = iNumberOfSM;
            // Kept only for the error messages built in SetState and CallMappedFunction.
            m_strTableName = strTableName;
            xmlReader.Close();
            // Success always returns 1; every failure throws instead.
            return (1);
        }
        #endregion

        /// <summary>
        /// CStateMachineBase is a base class for all State Mahine based driver such as CLampStateMachine.
        /// </summary>
        public CStateMachineBase()
        {
            /* REF: Copy constructer must not be virtual.
             * Region virtual_functions_are_not_used_in_constructors
             * If you call a virtual member function in a constructor,
             * the one defined in the constructor's own class (or its base) is called,
             * not the one in the derived class because the derived object hasn't been constructed yet. 
             * CStateMachineBase might be initialized from the derived classes.
             * so, do not call any virtual functions here.
             */

            this.m_SM_State = 0;
            // The machine starts in state 0, so the first transition needs a rule whose Source is
            // 0.
            this.CurrentState = 0;
            this.m_iNumOfSMRules = 0;
            this.m_iNumOfInternalMapping = 0;
            this.m_iIsFunctionMapped = false;
            // Real-time mode stays in effect until RegisterTransitionTable reads the table's mode.
            this.SimulationMode = eSimulationMode.REALTIME_MODE ;
        }

        ~CStateMachineBase()
        {
            /* Region virtual_functions_are_not_used_in_destructor, i.e.
             * Virtual anything is not use in destructor.
             * like CStateMachineBase::OnDispatch(), Once any derived class gets deleted
             * the pointer of object to base class
             * cannot invoke a function that get destroyed.
             */
        }
        //--------------------------------------------------------------------
        #region GetState()
        public Int32 GetState()
        {
            return m_SM_State;
        }
        #endregion

        #region SetState(State)
        public Int32 SetState(STATE_NAME State)
        {
            return SetState ((int)State);
        }
        #endregion

        #region SetState(int State)
        /// <summary>
        /// Passes the integer 0 for both parameter objects, so the action delegates receive boxed
        /// zeros rather than null.
        /// </summary>
        public Int32 SetState(Int32 State)
        {
            return SetState(State, 0, 0);
        }
        #endregion

        #region SetState (int iState, Object obj1, Object obj2)
        public Int32 SetState(Int32 iState, Object obj1, Object obj2)
        {
            String strMessage;

            // A rule count of zero means no table was registered. This throws instead of entering
            // the ERROR state.
            if (0 == m_iNumOfSMRules)
            {
                throw new InvalidOperationException
                (
                      "State transition Table has not been created. \n" +
                      " Use RegisterTransitionTable() to register the table."
                );
            }

            /* Are there any rules??. If not return. */
            if (!CheckStateMachineRule(iState))
            {
                // An illegal pair goes through the overridable EnterErrorState and returns -1
                // without dispatching. From then on GetState is ERROR, so only rules whose Source
                // is ERROR can leave it.
                strMessage = "Illegal State transition from " + m_SM_State.ToString();
                strMessage = strMessage + " to " + iState.ToString() + "\n";
                strMessage = strMessage + "Please check \n" + m_strTableName;
                this.EnterErrorState(eAcqERROR.ACQ_INVALID_SECTOR_TRANISITION, strMessage);
                return (-1);
            }

            // The state and parameters are updated before Dispatch, so the action already sees the
            // new state through GetState. If the action throws, the state stays changed.
            m_SM_State = iState;
            this.CurrentState = (STATE_NAME )m_SM_State;

            this.ParamObj1 = obj1;
            this.ParamObj2 = obj2;
            return (Dispatch(iState));
        }
        #endregion

        #region SetState (STATE_NAME state, Object obj1, Object obj2)
        public Int32 SetState(STATE_NAME state ,  Object obj1, Object obj2)
        {
            return SetState((int)state, obj1 , obj2 );
        }
        #endregion

        #region Transit()
        /// <summary>
        /// The Transit overloads call the matching SetState overloads and add nothing.
        /// </summary>
        public Int32 Transit(Int32 iState)
        {
            return SetState(iState);
        }

        public Int32 Transit(STATE_NAME State)
        {
            return SetState((int)State);
        }

        public Int32 Transit (Int32 iState, Object obj1, Object obj2)
        {
            return SetState(iState, obj1, obj2);
        }
        #endregion

        //------------------
        public virtual Int32 RegisterMappingFunction(String strFunctionMap)
        {
            // The base version registers nothing and returns 0.
            return 0;
        }

        public virtual Int32 RegisterStateFunction(Int32 iState)
        {
            return 0;
        }

        //--------------------------------------------------------------------
        protected virtual void EnterErrorState(eAcqERROR eErrID, String strErrMsg)
        {
            // Both forms of the state are set to ERROR so that GetState and CurrentState agree.
            // The error is then passed to ErrorHandlingManager.ErrorLog.
            CurrentState = STATE_NAME.ERROR;
            m_SM_State = (Int32)STATE_NAME.ERROR;
            Error_ID = eErrID;
            Error_Msg = strErrMsg;
            ErrorHandle.ErrorHandlingManager.ErrorLog(Error_ID, Error_Msg) ;
        }
        //--------------------------------------------------------------------
    }
}
