/*
 * Converts coordinates between three forms: geographic latitude, longitude and height on the GRS80
 * ellipsoid; a transverse Mercator grid on the Bessel ellipsoid; and a UTM-style grid on WGS84. A
 * separate WebView2 extension builds a JavaScript call from a function name and JSON arguments.
 * AGROS chains small steps in both directions: geodetic to Cartesian, a seven-parameter Helmert
 * transform, Cartesian back to geodetic, then grid projection. Invert reverses that chain using
 * its own parameter set. AGROSUTM does forward and inverse Krüger-series UTM and shares the
 * mutable offsets fixX and fixY between both directions.
 */
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace BellaVan
{

    /// <summary>
    /// Lets host code call a named page function in a WebView2 control without building script text
    /// by hand.
    /// </summary>
    public static class WebView2Extensions
    {
        /// <summary>
        /// Arguments are serialized with Newtonsoft, so strings come out quoted and escaped, and
        /// objects become JSON literals. For example, ("f", 1, "a") produces the script f(1, "a");.
        /// With no parameters the script is f();.
        /// </summary>
        public static async Task<string> ExecuteScriptFunctionAsync(this WebView2 webView2, string functionName, params object[] parameters)
        {
            string script = $"{functionName}(";

            for (int i = 0; i < parameters.Length; i++)
            {
                script += JsonConvert.SerializeObject(parameters[i]);
                // Adds a separator after every argument except the last, so no trailing comma is
                // written.
                if (i < parameters.Length - 1)
                {
                    script += ", ";
                }
            }

            script += ");";

            // ExecuteScriptAsync returns the script's result as a JSON-encoded string, so callers
            // must deserialize it themselves.
            return await webView2.ExecuteScriptAsync(script);
        }

    }
    /// <summary>
    /// Uses static double arrays of three elements throughout. Angles are radians inside the
    /// helpers, while the public Konvert and Invert take and return degrees.
    /// </summary>
    public static class AGROS
    {
        /// <summary>
        /// Input is [latitude°, longitude°, height] on GRS80. The output is [grid easting with the
        /// 7,500,000 offset, grid northing, 0]. The third element is always 0 because BL_xyDKS
        /// never sets retVal[2].
        /// </summary>
        public static double[] Konvert(double[] koordinate)
        {
            //formule za konverziju iz Etrs u D48 i D96

            double fi_rad = Convert.ToDouble(koordinate[0]) * Math.PI / 180;
            // The height is passed straight through as ellipsoidal height and is not converted.
            double la_rad = Convert.ToDouble(koordinate[1]) * Math.PI / 180;
            double[] tmp = BLh2XYZ(fi_rad, la_rad, Convert.ToDouble(koordinate[2]));
            double X = tmp[0];
            double Y = tmp[1];
            double Z = tmp[2];
            // The _E_7 parameter set is used only in this forward direction. Invert uses the
            // separate _7_E set, whose values are close to the negatives of these.
            tmp = X1Y1Z1_X2Y2Z2(X, Y, Z, Tx_E_7, Ty_E_7, Tz_E_7, Ex_E_7, Ey_E_7, Ez_E_7, r_E_7);
            X = tmp[0];
            Y = tmp[1];
            Z = tmp[2];
            // The Cartesian point now belongs to the Bessel datum, so it is turned back into
            // latitude and longitude on that ellipsoid. The resulting height is dropped by the
            // next step.
            tmp = XYZ_BLh(X, Y, Z);
            X = tmp[0];
            Y = tmp[1];
            Z = tmp[2];
            // Only latitude and longitude go into the projection, so X receives the northing and Y
            // the easting.
            tmp = BL_xyDKS(X, Y);
            X = tmp[0];
            Y = tmp[1];
            Z = tmp[2];
            // The order is swapped to easting, northing, which is the same order Invert reads from
            // koordinate[0] and koordinate[1].
            double[] ret = new double[] { Y, X, Z };
            return ret;

        }

        //A6 GRS80 elipsoid vanjski radijus:6378137


        public static double[] BLh2XYZ(double latit, double longit, double hgk)
        {
            // Turns geodetic latitude and longitude in radians, plus ellipsoidal height, into
            // geocentric Cartesian X, Y, Z on GRS80.
            double[] retVal = new double[3];
            double A6 = 0;
            double B6 = 0;
            A6 = 6378137;
            B6 = 6356752.31425;
            double X, Y, Z;
            // FI is the first eccentricity squared, (a²−b²)/a². EK is the second eccentricity
            // squared, (a²−b²)/b².
            double FI = (A6 - B6) * (A6 + B6) / A6 / A6;
            double EK = (A6 - B6) * (A6 + B6) / B6 / B6;
            double ri = EK * Math.Cos(latit) * Math.Cos(latit);
            // ni is the prime-vertical radius of curvature, a²/(b·√(1+e'²cos²φ)). At the equator
            // it equals a, and it grows toward the poles.
            double ni = A6 * A6 / (B6 * Math.Sqrt(1 + ri));
            X = (ni + hgk) * Math.Cos(latit) * Math.Cos(longit);
            Y = (ni + hgk) * Math.Cos(latit) * Math.Sin(longit);
            // Z uses (1−e²)·N rather than N, because the ellipsoid is flattened along its polar
            // axis.
            Z = ((1 - FI) * ni + hgk) * Math.Sin(latit);
            retVal[0] = X;
            retVal[1] = Y;
            retVal[2] = Z;
            return retVal;
        }

        /// <summary>
        /// Applies a seven-parameter similarity transform to a point: three translations in metres,
        /// three small rotations in arc seconds, and a scale in parts per million. Rotation by all
        /// three angles uses a full rotation matrix with sines and cosines, not the small-angle
        /// form.
        /// </summary>
        public static double[] X1Y1Z1_X2Y2Z2(double X1, double Y1, double Z1, double tx, double ty, double tz, double ex, double ey, double ez, double rm)
        {
            double[] retVal = new double[3];
            // 206264.806… is the number of arc seconds in one radian, so this turns arc seconds
            // into radians.
            ex = ex / 206264.806247096355709120463709820669853687286376953125;
            ey = ey / 206264.806247096355709120463709820669853687286376953125;
            ez = ez / 206264.806247096355709120463709820669853687286376953125;
            // A scale given in ppm becomes a factor. For example, r = −7.78668 gives 1 −
            // 0.00000778668.
            rm = (rm / 1000000) + 1;

            // m1…m9 are the rows of the combined rotation matrix built from the three angles ex,
            // ey and ez.
            double m1 = Math.Cos(ey) * Math.Cos(ez);
            double m2 = Math.Sin(ex) * Math.Sin(ey) * Math.Cos(ez) - Math.Cos(ex) * Math.Sin(ez);
            double m3 = Math.Cos(ex) * Math.Sin(ey) * Math.Cos(ez) + Math.Sin(ex) * Math.Sin(ez);
            double m4 = Math.Cos(ey) * Math.Sin(ez);
            double m5 = Math.Sin(ex) * Math.Sin(ey) * Math.Sin(ez) + Math.Cos(ex) * Math.Cos(ez);
            double m6 = Math.Cos(ex) * Math.Sin(ey) * Math.Sin(ez) - Math.Sin(ex) * Math.Cos(ez);
            double m7 = -Math.Sin(ey);
            double m8 = Math.Sin(ex) * Math.Cos(ey);
            double m9 = Math.Cos(ex) * Math.Cos(ey);

            // The point is rotated first, then scaled, then translated.
            double X2 = tx + rm * (m1 * X1 + m2 * Y1 + m3 * Z1);
            double Y2 = ty + rm * (m4 * X1 + m5 * Y1 + m6 * Z1);
            double Z2 = tz + rm * (m7 * X1 + m8 * Y1 + m9 * Z1);
            retVal[0] = X2;
            retVal[1] = Y2;
            retVal[2] = Z2;
            return retVal;
        }

        /// <summary>
        /// Turns Cartesian X, Y, Z back into latitude and longitude in radians plus height, on the
        /// Bessel ellipsoid. It uses a single closed-form Bowring step with no iteration.
        /// </summary>
        public static double[] XYZ_BLh(double X, double Y, double Z)
        {
            double[] retVal = new double[3];
            double A6 = 6377397.1550;
            double B6 = 6356078.9630;
            double fi6 = (A6 - B6) * (A6 + B6) / A6 / A6;
            double ek6 = (A6 - B6) * (A6 + B6) / B6 / B6;
            double r6 = Math.Sqrt(X * X + Y * Y);
            // t0 is the parametric latitude, used as the starting estimate for the Bowring formula
            // below.
            double t0 = Math.Atan(Z * A6 / r6 / B6);
            double sin_t06 = Math.Sin(t0);
            double cos_t06 = Math.Cos(t0);
            double latit = System.Convert.ToDouble(System.Math.Atan((Z + ek6 * B6 * (sin_t06 * sin_t06 * sin_t06)) / (r6 - fi6 * A6 * (cos_t06 * cos_t06 * cos_t06))));
            double cos_latit = Math.Cos(latit);
            double fi_6 = ek6 * cos_latit * cos_latit;
            double N_fi6 = A6 * A6 / (B6 * Math.Sqrt(1 + fi_6));
            retVal[0] = latit;
            // Atan(Y/X) returns a longitude only in the range −90° to +90°.
            double longit = System.Convert.ToDouble(Math.Atan(Y / X));
            retVal[1] = longit;
            // Height is the horizontal distance divided by cos(latitude), minus the prime-vertical
            // radius N at that latitude.
            double H = (r6 / Math.Cos(latit)) - N_fi6;
            retVal[2] = H;
            return retVal;
        }


        /// <summary>
        /// Projects Bessel latitude and longitude (radians) with a transverse Mercator series. It
        /// returns [northing, easting, 0].
        /// </summary>
        public static double[] BL_xyDKS(double fi, double la)
        {
            double[] retVal = new double[3];
            double L0 = 7;
            double a = 6377397.15500;
            double b = 6356078.96325000000;

            // L0·3 puts the central meridian at 21°. la0 is the longitude difference from it, in
            // radians.
            double la0 = (la - (L0 * 3 * Math.PI / 180));
            double m0 = 0.9999;
            // deltaguadr is the first eccentricity e itself, not squared, which is why it appears
            // squared everywhere below.
            double deltaguadr = Math.Sqrt((a * a - b * b) / (a * a));
            double eseguadr = Math.Sqrt((a * a - b * b) / (b * b));
            double e = Math.Exp(1);
            // a0000, a2, a4 and a6 are the coefficients of the meridian-arc series, expanded up to
            // e¹⁰.
            double a0000 = (1) + (3.0 / 4.0) * deltaguadr * deltaguadr + (45.00 / 64.00) * Math.Pow(deltaguadr, 4) + (175.00 / 256.00) * Math.Pow(deltaguadr, 6) + (11025.00 / 16384.00) * Math.Pow(deltaguadr, 8) + (43659.00 / 65536.00) * Math.Pow(deltaguadr, 10);
            double a2 = (3.00 / 4.00) * deltaguadr * deltaguadr + (15.00 / 16.00) * Math.Pow(deltaguadr, 4) + (525.00 / 512.00) * Math.Pow(deltaguadr, 6) + (2205.00 / 2048.00) * Math.Pow(deltaguadr, 8) + (72765.00 / 65536.00) * Math.Pow(deltaguadr, 10);
            double a4 = (15.00 / 64.00) * Math.Pow(deltaguadr, 4) + (105.00 / 256.00) * Math.Pow(deltaguadr, 6) + (2205.00 / 4096.00) * Math.Pow(deltaguadr, 8) + (10395.00 / 16384.00) * Math.Pow(deltaguadr, 10);
            double a6 = (35.00 / 512.00) * Math.Pow(deltaguadr, 6) + (315.00 / 2048.00) * Math.Pow(deltaguadr, 8) + (31185.00 / 131072.00) * Math.Pow(deltaguadr, 10);
            double bi = fi;
            // AF is the length of the meridian arc from the equator to latitude bi.
            double AF = a * (1 - deltaguadr * deltaguadr) * ((a0000 * bi) - (a2 / 2) * Math.Sin(2 * bi) + (a4 / 4) * Math.Sin(4 * bi) - (a6 / 6) * Math.Sin(6 * bi));
            double teta = Math.Tan(bi);
            double eta = eseguadr * Math.Cos(bi);
            double ni = a / Math.Sqrt(1 - deltaguadr * deltaguadr * (Math.Sin(bi) * Math.Sin(bi)));
            double F55 = ni * Math.Cos(bi);
            double F66 = ni * (Math.Cos(bi) * Math.Cos(bi) * Math.Cos(bi)) * (1 - teta * teta + eta * eta) / 6.00;
            double F77 = ni * (Math.Cos(bi) * Math.Cos(bi) * Math.Cos(bi) * Math.Cos(bi) * (5 - 18 * teta * teta + Math.Pow(teta, 4) + 14 * eta * eta - 58 * teta * teta * eta * eta) / 120.00);
            double FC1 = ni * Math.Sin(bi) * Math.Cos(bi) / 2;
            double FC2 = ni * Math.Sin(bi) * (Math.Cos(bi) * Math.Cos(bi) * Math.Cos(bi)) * (5 - teta * teta + 9 * eta * eta + 4 * eta * eta * eta * eta) / 24.00;
            double FC3 = ni * Math.Sin(bi) * (Math.Cos(bi) * Math.Cos(bi) * Math.Cos(bi) * Math.Cos(bi) * Math.Cos(bi)) * (61 - 58 * teta * teta + Math.Pow(teta, 4)) / 720.00;

            // y0 and fa are the easting and northing series in powers of the longitude difference,
            // up to the fifth power.
            double y0 = F55 * la0 + F66 * la0 * la0 * la0 + F77 * la0 * la0 * la0 * la0 * la0;
            double fa = AF + FC1 * la0 * la0 + FC2 * la0 * la0 * la0 * la0 + FC3 * la0 * la0 * la0 * la0 * la0;
            double xo = fa * m0;
            // The grid is scaled by 0.9999. A false easting of 500,000 m plus L0·1,000,000 is then
            // added. A point on the 21° meridian therefore gets yo = 7,500,000 exactly.
            double yo = y0 * m0 + 500000.00 + L0 * 1000000.00;

            retVal[0] = xo;
            retVal[1] = yo;
            return retVal;
        }

        /// <summary>
        /// Input is [easting, northing, height] on the Bessel grid. The output is [latitude°,
        /// longitude°, height] on GRS80.
        /// </summary>
        public static double[] Invert(double[] koordinate)
        {
            //formule za konverziju iz Djk u Hrs

            double yo = Convert.ToDouble(koordinate[0]);
            double xo = Convert.ToDouble(koordinate[1]);
            // The arguments are passed as (northing, easting) to match yxDKS_BL's (X, Y)
            // parameters. That method returns its results in slots 1 and 2.
            double[] tmp = yxDKS_BL(xo, yo);
            double fi = tmp[1];
            double la = tmp[2];
            tmp = BLh2XYZbessel(fi, la, Convert.ToDouble(koordinate[2]));
            double X = tmp[0];
            double Y = tmp[1];
            double Z = tmp[2];
            // Uses the reverse parameter set so that the datum shift is undone.
            tmp = X1Y1Z1_X2Y2Z2(X, Y, Z, Tx_7_E, Ty_7_E, Tz_7_E, Ex_7_E, Ey_7_E, Ez_7_E, r_7_E);
            X = tmp[0];
            Y = tmp[1];
            Z = tmp[2];
            tmp = XYZ_BLhgrs80(X, Y, Z);

            // Only this final step turns radians back to degrees. All earlier steps work in
            // radians.
            double latit = tmp[0] * 180 / Math.PI;
            double longit = tmp[1] * 180 / Math.PI;
            double H = tmp[2];
            double[] ret = new double[] { latit, longit, H };
            return ret;

        }
        /// <summary>
        /// Forward datum-shift parameters, used from GRS80 to Bessel: translations in metres,
        /// rotations in arc seconds, and scale in ppm.
        /// </summary>
        private static double Tx_E_7 = -577.87531;
        private static double Ty_E_7 = -165.26647;
        private static double Tz_E_7 = -391.17280;
        private static double Ex_E_7 = -4.91444;
        private static double Ey_E_7 = 0.94760;
        private static double Ez_E_7 = 13.05095;
        private static double r_E_7 = -7.78668;

        /// <summary>
        /// Reverse datum-shift parameters, used from Bessel to GRS80, in the same units as above.
        /// </summary>
        private static double Tx_7_E = 577.88891;
        private static double Ty_7_E = 165.22205;
        private static double Tz_7_E = 391.18289;
        private static double Ex_7_E = 4.91450;
        private static double Ey_7_E = -0.94729;
        private static double Ez_7_E = -13.05098;
        private static double r_7_E = 7.78664;



        /// <summary>
        /// Inverse of BL_xyDKS. It takes a northing X and an easting Y and returns latitude in
        /// retVal[1] and longitude in retVal[2], both in radians. retVal[0] stays 0.
        /// </summary>
        public static double[] yxDKS_BL(double X, double Y)
        {
            double[] retVal = new double[3];
            double a = 6377397.15500;   // Big-, equatorial-
            double b = 6356078.96325000000;
            double L0 = 21;
            double la0 = L0 * Math.PI / 180;   // pretvorba stupnjeva u rad:  180 [°] = PI
            double deltaguadr = Math.Sqrt((a * a - b * b) / (a * a));
            double eseguadr = Math.Sqrt((a * a - b * b) / (b * b));
            double e = Math.Exp(1);          // baza prirodnoga logaritma

            /* koeficijenti nizova */
            double a0000 = (1) + (3.0 / 4.0) * deltaguadr * deltaguadr + (45.00 / 64.00) * Math.Pow(deltaguadr, 4) +
                (175.00 / 256.00) * Math.Pow(deltaguadr, 6) + (11025.00 / 16384.00) * Math.Pow(deltaguadr, 8) +
                (43659.00 / 65536.00) * Math.Pow(deltaguadr, 10);
            double a2 = (3.00 / 4.00) * deltaguadr * deltaguadr + (15.00 / 16.00) * Math.Pow(deltaguadr, 4) +
                (525.00 / 512.00) * Math.Pow(deltaguadr, 6) + (2205.00 / 2048.00) * Math.Pow(deltaguadr, 8) +
                (72765.00 / 65536.00) * Math.Pow(deltaguadr, 10);
            double a4 = (15.00 / 64.00) * Math.Pow(deltaguadr, 4) + (105.00 / 256.00) * Math.Pow(deltaguadr, 6) +
                (2205.00 / 4096.00) * Math.Pow(deltaguadr, 8) + (10395.00 / 16384.00) * Math.Pow(deltaguadr, 10);
            double a6 = (35.00 / 512.00) * Math.Pow(deltaguadr, 6) + (315.00 / 2048.00) * Math.Pow(deltaguadr, 8) +
                (31185.00 / 131072.00) * Math.Pow(deltaguadr, 10);

            double m0 = 0.9999;

            /* X i Y su prilagodba Gauss-Krügerovim koordinatama */
            double TF = X / m0;
            // Removes the 7,500,000 false easting before undoing the 0.9999 scale, so GF is the
            // true distance from the 21° meridian.
            double GF = (Y - 7000000 - 500000) / m0;

            /* iterativan proračun */
            double HB = 2 * TF / (a + b);           // prva aproksimacija (isprva)
            double IB = a * (1 - deltaguadr * deltaguadr) * (a0000 * HB - (a2 / 2) * Math.Sin(2 * HB) +
                                                    (a4 / 4) * Math.Sin(4 * HB) - (a6 / 6) * Math.Sin(6 * HB));
            // izračun ordinate meridijanskog luka  
            double Sth = TF - IB;                                   // prva iterativna razlika
            // Finds the footpoint latitude, whose meridian arc equals TF. Each pass corrects HB by
            // the remaining arc difference divided by the mean radius (a+b)/2. The loop stops once
            // that difference is within 0.001 m.
            while (Math.Abs(Sth) > 0.001) // 1mm u stvarnosti  
            {
                HB = HB + 2 * Sth / (a + b);
                IB = a * (1 - deltaguadr * deltaguadr) * (a0000 * HB - (a2 / 2) * Math.Sin(2 * HB) +
                                              (a4 / 4) * Math.Sin(4 * HB) - (a6 / 6) * Math.Sin(6 * HB));
                Sth = TF - IB;
            }
            // These are the footpoint terms: tangent, η and the prime-vertical radius. They feed
            // the inverse series in powers of GF.
            double TNB = Math.Tan(HB);
            double etaNB = eseguadr * Math.Cos(HB);
            double NB = (a) / Math.Sqrt(1 - deltaguadr * deltaguadr * (Math.Sin(HB) * Math.Sin(HB)));
            double VDH1 = -(TNB) * (1 + etaNB * etaNB) / (2 * NB * NB);
            double VD1 = (TNB) * (5 + 3 * TNB * TNB + 6 * etaNB * etaNB - 6 * TNB * TNB * etaNB * etaNB) / (24 * NB * NB * NB * NB);
            double XHL1 = (1) / (NB * Math.Cos(HB));
            double XL1 = -(1 + 2 * TNB * TNB + etaNB * etaNB) / (6 * NB * NB * NB * Math.Cos(HB));
            double XL2 = (5 + 28 * TNB * TNB + 24 * TNB * TNB * TNB * TNB) / (120 * NB * NB * NB * NB * NB * Math.Cos(HB));

            // Latitude corrections use even powers of GF and longitude terms use odd powers, so a
            // point with GF = 0 lies on the footpoint latitude and the central meridian.
            double FIDKS = HB + VDH1 * GF * GF + VD1 * GF * GF * GF * GF;
            double LADKS = XHL1 * GF + XL1 * GF * GF * GF + XL2 * GF * GF * GF * GF * GF;

            // Adds the central meridian back, since LADKS is only the offset from it.
            double skvadr = la0 + LADKS;  // korekcija geodetske duljine  
            retVal[1] = FIDKS;
            retVal[2] = skvadr;
            return retVal;
        }

        public static double[] BLh2XYZbessel(double latit, double longit, double hgk)
        {
            double[] retVal = new double[3];
            double A6 = 0;
            double B6 = 0;

            A6 = 6377397.15500;   // Big rotation semi-axes 
            B6 = 6356078.96325000000;     // Smallest rotation semi-axes 
            double X, Y, Z;
            double FI = (A6 - B6) * (A6 + B6) / A6 / A6;
            double EK = (A6 - B6) * (A6 + B6) / B6 / B6;
            double ri = EK * Math.Cos(latit) * Math.Cos(latit);
            double ni = A6 * A6 / (B6 * Math.Sqrt(1 + ri));
            X = (ni + hgk) * Math.Cos(latit) * Math.Cos(longit);
            Y = (ni + hgk) * Math.Cos(latit) * Math.Sin(longit);
            Z = ((1 - FI) * ni + hgk) * Math.Sin(latit);
            retVal[0] = X;
            retVal[1] = Y;
            retVal[2] = Z;
            return retVal;
        }

        public static double[] XYZ_BLhgrs80(double X, double Y, double Z)
        {
            double[] retVal = new double[3];

            double A6 = 6378137;    // Big rotation semi-axes 
            double B6 = 6356752.31414034700;     // Smallest rotation semi-axes 
            double fi6 = (A6 - B6) * (A6 + B6) / A6 / A6;
            double ek6 = (A6 - B6) * (A6 + B6) / B6 / B6;
            double r6 = System.Math.Sqrt(X * X + Y * Y);
            double t0 = Math.Atan(Z * A6 / r6 / B6);
            double sin_t06 = Math.Sin(t0);
            double cos_t06 = Math.Cos(t0);
            double latit = Math.Atan((Z + ek6 * B6 * (sin_t06 * sin_t06 * sin_t06)) / (r6 - fi6 * A6 * (cos_t06 * cos_t06 * cos_t06)));
            double cos_latit = Math.Cos(latit);
            double fi_6 = ek6 * cos_latit * cos_latit;
            double N_fi6 = A6 * A6 / (B6 * System.Math.Sqrt(1 + fi_6));
            retVal[0] = latit;
            double longit = Math.Atan(Y / X);
            retVal[1] = longit;
            double H = (r6 / Math.Cos(latit)) - N_fi6;
            retVal[2] = H;
            return retVal;
        }

    }
    /// <summary>
    /// UTM-style conversion on WGS84 using Krüger series. Lengths are in kilometres internally,
    /// while inputs and outputs are in metres, shifted by fixX and fixY.
    /// </summary>
    public static class AGROSUTM
    {
        // za WGS84 elipsoid:
        private const double invflat = 298.257223563;
        /// <summary>
        /// f is the flattening, and n is the third flattening f/(2−f). Of these, only n is used, in
        /// the conformal-latitude step.
        /// </summary>
        private const double f = (1.0 / invflat);
        private const double n = (f / (2.0 - f));
        private const double a = 6378.137;  // km
        private const double k0 = 0.9996;
        private const int nstepeni = 6;

        /// <summary>
        /// These offsets are static and shared. Konvert subtracts them and Invert adds them back,
        /// so a round trip only matches if they are unchanged between the two calls.
        /// </summary>
        public static double fixX;
        public static double fixY;

        /// <summary>
        /// A is the rectifying radius in km. Alfa, Beta and Delta are the precomputed forward,
        /// inverse and latitude series coefficients for this ellipsoid.
        /// </summary>
        private const double A = 6367.449145823416;   // km
        private const double Alfa1 = 0.0008377318188192541;
        private const double Alfa2 = 7.608496958699166e-07;
        private const double Alfa3 = 1.2034877875966648e-09;
        private const double Beta1 = 0.000837732164082144;
        private const double Beta2 = 5.906110863719917e-08;
        private const double Beta3 = 1.6769911794379752e-10;
        private const double Delta1 = 0.003356551448628875;
        private const double Delta2 = 6.571913193172695e-06;
        private const double Delta3 = 1.7677459962075596e-08;

        /// <summary>
        /// Takes [latitude°, longitude°] and returns [easting, northing] in metres, after the
        /// fixX/fixY shift.
        /// </summary>
        public static double[] Konvert(double[] latlon)
        {
            double fi, lambda, xx, yy, pom;
            double E = 0, N = 0;
            double LongOrigin;
            double PolozajSjeverJug;
            PolozajSjeverJug = 0;
            // A negative latitude adds a 10,000 km false northing.
            if (latlon[0] < 0) PolozajSjeverJug = 10000;
            // centralni meridijan zone u koje spada lokacija
            LongOrigin = 3 + Math.Floor(latlon[1] / 6) * 6;

            // pretvorba u radijane

            fi = latlon[0] * Math.PI / 180.0;
            // The zone's central meridian is 3 + floor(lon/6)·6. For example, 16.4° gives
            // floor(2.73) = 2, so the meridian is 15°.
            lambda = latlon[1] * Math.PI / 180.0;
            LongOrigin = LongOrigin * Math.PI / 180.0;

            // pom is the sinh of the conformal latitude ψ, which equals tan(conformal latitude).
            // It is built from atanh(sin φ) minus the eccentricity term, where 2√n/(1+n) equals
            // the eccentricity.
            pom = Math.Sinh(Atanh(Math.Sin(fi)) - 2.0 * (Math.Sqrt(n) / (1.0 + n)) * Atanh(Math.Sin(fi) * 2 * (Math.Sqrt(n) / (1.0 + n))));

            // xx and yy are the spherical transverse Mercator coordinates ξ′ and η′, before the
            // Krüger corrections.
            xx = Math.Atan(pom / Math.Cos(lambda - LongOrigin));
            yy = Atanh(Math.Sin(lambda - LongOrigin) / Math.Sqrt(1.0 + pom * pom));

            // The false easting is 7,500 km, not 500 km, with scale k0 = 0.9996. A point on the
            // central meridian therefore gets E = 7,500,000 m before fixX is applied.
            E = 7500.0 + k0 * A * (yy + Alfa1 * Math.Cos(2.0 * xx) * Math.Sinh(2.0 * yy) + Alfa2 * Math.Cos(4.0 * xx) * Math.Sinh(4.0 * yy) + Alfa3 * Math.Cos(6.0 * xx) * Math.Sinh(6.0 * yy));
            E *= 1000.0;    // u metre

            N = PolozajSjeverJug + k0 * A * (xx + Alfa1 * Math.Sin(2.0 * xx) * Math.Cosh(2.0 * yy) + Alfa2 * Math.Sin(4.0 * xx) * Math.Cosh(4.0 * yy) + Alfa3 * Math.Sin(6.0 * xx) * Math.Cosh(6.0 * yy));
            N *= 1000.0;
            // prilagodba mjestu

            E -= fixX;
            N -= fixY;

            return new double[] { E, N };
        }



        /// <summary>
        /// Computes atanh as ½·ln((1+x)/(1−x)). At x = ±1, such as at the poles, one logarithm is
        /// of 0 and the result is infinite.
        /// </summary>
        private static double Atanh(double x)
        {
            return (Math.Log(1.0 + x) - Math.Log(1.0 - x)) / 2.0;
        }




        /// <summary>
        /// Takes [easting, northing] in metres, shifted by fixX/fixY, and returns [latitude°,
        /// longitude°].
        /// </summary>
        public static double[] Invert(double[] EN)
        {
            double fi, lambda, E, N;
            double LongOrigin;

            // The central meridian is fixed at 3 + 3·6 = 21° and does not depend on the input. The
            // result therefore only inverts Konvert for points that Konvert placed in the 18°–24°
            // zone.
            LongOrigin = 3.0 + 3.0 * nstepeni;

            E = EN[0];
            N = EN[1];
            fi = 0.0;
            lambda = 0.0;

            // korekcija mjesta 

            E = E + fixX;
            // The offsets are restored before any other step, mirroring the subtraction at the end
            // of Konvert.
            N = N + fixY;

            double PolozajSjeverJug;
            PolozajSjeverJug = 0;
            // A negative northing is taken as southern, and 10,000 km is used as the
            // false-northing term.
            if (N < 0) PolozajSjeverJug = 10000.0;

            // u km

            E = E / 1000.0;
            N = N / 1000.0;

            // GF and TF are the normalized northing and easting, ξ and η, after removing the false
            // values and the k0·A scale.
            double GF = (N - PolozajSjeverJug) / (k0 * A);
            double TF = (E - 7500.0) / (k0 * A);


            // The Beta series removes the Krüger terms, which recovers the spherical coordinates
            // ξ′ and η′.
            double xx = GF - (Beta1 * Math.Sin(2.0 * GF) * Math.Cosh(2.0 * TF) + Beta2 * Math.Sin(4.0 * GF) * Math.Cosh(4.0 * TF) + Beta3 * Math.Sin(6.0 * GF) * Math.Cosh(6.0 * TF));
            double yy = TF - (Beta1 * Math.Cos(2.0 * GF) * Math.Sinh(2.0 * TF) + Beta2 * Math.Cos(4.0 * GF) * Math.Sinh(4.0 * TF) + Beta3 * Math.Cos(6.0 * GF) * Math.Sinh(6.0 * TF));

            // pp is the conformal latitude, recovered from ξ′ and η′.
            double pp = Math.Asin(Math.Sin(xx) / Math.Cosh(yy));


            // The Delta series turns the conformal latitude into geodetic latitude without
            // iteration.
            fi = pp + (Delta1 * Math.Sin(2.0 * pp) + Delta2 * Math.Sin(4.0 * pp) + Delta3 * Math.Sin(6.0 * pp));
            lambda = LongOrigin * Math.PI / 180.0 + Math.Atan(Math.Sinh(yy) / Math.Cos(xx));

            // Results are converted from radians to degrees, in the same [latitude, longitude]
            // order that Konvert accepts.
            return new double[] { fi * 180.0 / Math.PI, lambda * 180.0 / Math.PI };

        }
    }


}
