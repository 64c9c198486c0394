/*
 * Builds a system calibration map for one color. For every chamber it fits the chamber's mean
 * intensity against the dose-meter reading across all motor positions. It then divides the fitted
 * gain by the chip map's gain for that chamber. It also records the chamber's averaged position,
 * shifted by half a chamber size.
 */
namespace Pelmemex.VelnoRia.DataModel.SystemCalibrations
{
    using System.Collections;
    using System.Drawing;
    using DotNetMatrix;
    using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
    using Pelmemex.VelnoRia.DataModel.Images;

    class SystemCalibration : CalibrationBase
    {
        public GainAtColor GetSystemCalibration(Dye dye, C2D2DBoxData cData, int color_indx, int cn, int sn, int xn, int yn, 
            double chamber_size_x, double chamber_size_y, ArrayList imageList, GainAtColor chipCal)
        {
            GainAtColor cal_v3 = new GainAtColor(xn, yn, dye);
            cal_v3.x_loc = new double[xn, yn];
            cal_v3.y_loc = new double[xn, yn];
            Point[,] prevLoc = null;
            

            cal_v3.MaxScanShift = 0;
            // Initial find location for each smaller chamber.
            InitPrevLoc(ref prevLoc, cData, color_indx, 0, xn, yn);

            for (int j = 0; j < yn; j++)
            {
                for (int i = 0; i < xn; i++)
                {
                    double[] DN = new double[sn];
                    double[] doseMeter = new double[sn];

                    double wellx = 0, welly = 0;
                 
                    for (int k = 0; k < sn; k++)
                    {
                        // Images are grouped by motor position with cn colors each. For example,
                        // cn = 3, color 1 and k = 2 read image 7.
                        Pelmemex.VelnoRia.DataModel.Images.BMImage bmImage = imageList[k * cn + color_indx] as Pelmemex.VelnoRia.DataModel.Images.BMImage;

                        cal_v3.MaxScanShift = GetMaxScanShift(ref prevLoc, cData, color_indx, cal_v3.MaxScanShift, k, xn, yn);
                        DN[k] = bmImage.DoseMeterReading;
                        doseMeter[k] = cData.m_data[k, color_indx].m_data[i, j].ave;
                        wellx += cData.m_data[k, color_indx].m_data[i, j].wellx;
                        welly += cData.m_data[k, color_indx].m_data[i, j].welly;
                    }

                    // The x values are the dose-meter readings and the y values the chamber means,
                    // despite the array names. Element 0 of the result is taken as the offset and
                    // element 1 as the gain.
                    double[] solve_result = LeastSquareSolver.Solve(DN, doseMeter, 1);

                    double gainAtXY = 0, offsetAtXY = 0;
                    // chipCal must cover at least xn by yn cells, because it is indexed at the
                    // same chamber position.
                    gainAtXY = solve_result[1] / chipCal.gains[i, j];
                    offsetAtXY = solve_result[0];

                    cal_v3.gains[i, j] = gainAtXY;
                    cal_v3.offsets[i, j] = offsetAtXY;

                    // The well coordinates are averaged over all sn motor positions, then moved by
                    // half the chamber size in pixels.
                    cal_v3.x_loc[i, j] = wellx / sn + chamber_size_x / 2;
                    cal_v3.y_loc[i, j] = welly / sn + chamber_size_y / 2;
                }
            }

            cal_v3.NormalizeGains();

            return cal_v3;
        }
    }
}
