/*
 * Drives CStateMachineBase through a one-rule transition table written to a temporary XML file.
 * The nested Machine supplies action 82901 twice, once per mode, and each delegate records that it
 * ran. The test can then see that simulation mode picks the simulation delegate and that a
 * transition missing from the table runs no action.
 */
using System.IO;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.ErrorHandle;
using Xunit;

namespace VelnoRia.Tests
{
    public class StateMachineBaseTests
    {
        class Machine : CStateMachineBase
        {
            public string Called = "";
            public Machine()
            {
                NumOfInternalMapping = 1;
                m_FucMapping = new[] { new FUNCTION_MAPPING { iFM_ID = 82901, funDelegate = (a, b) => { Called += "real"; return 1; } } };
                // The simulation delegate appends its first argument, which is how the 5 passed to
                // SetState shows up as sim5.
                m_FucMapping_Simulation = new[] { new FUNCTION_MAPPING { iFM_ID = 82901, funDelegate = (a, b) => { Called += "sim" + a; return 1; } } };
            }
        }

        [Fact]
        public void RunsTheTableInSimulationAndRefusesATransitionItLacks()
        {
            string table = Path.GetTempFileName();
            File.WriteAllText(table, "<StateMachine_XML><Info><Company>P</Company><Doc_Name>T</Doc_Name><Purpose>T</Purpose>" +
                "<Created_Date>d</Created_Date><Created_By>b</Created_By><Modified_Date>d</Modified_Date><Modified_By>b</Modified_By></Info>" +
                "<StateMachineTransition><SimulationMode>1</SimulationMode><NumberOfTransitionRules>1</NumberOfTransitionRules>" +
                "<Transition><Source>0</Source><Target>2901</Target><Action>82901</Action></Transition>" +
                "</StateMachineTransition></StateMachine_XML>");
            var machine = new Machine();
            Assert.Equal(1, machine.RegisterTransitionTable(table));
            // The file is deleted straight after registration and the later SetState still works,
            // so the table is read in by RegisterTransitionTable.
            File.Delete(table);

            Assert.Equal(eSimulationMode.SIMULATION, machine.SimulationMode);
            Assert.Equal(1, machine.SetState(STATE_NAME.FS_VAC_HOLD, 5, 0));
            Assert.Equal("sim5", machine.Called);
            Assert.Equal(2901, machine.GetState());

            // No rule in the table covers FS_VAC_RELEASE, so SetState returns -1 and the machine
            // enters ERROR with the invalid-transition error. Called stays sim5 because no
            // delegate ran.
            Assert.Equal(-1, machine.SetState(STATE_NAME.FS_VAC_RELEASE));
            Assert.Equal(STATE_NAME.ERROR, machine.CurrentState);
            Assert.Equal(eAcqERROR.ACQ_INVALID_SECTOR_TRANISITION, machine.Error_ID);
            Assert.Equal("sim5", machine.Called);
        }
    }
}
