/*
 * Computes month and week boundaries for dates. Month bounds come from day arithmetic on the date
 * part of a given date, or of day 1 of a month number in the current year. Week bounds use
 * Monday-to-Sunday weeks numbered by the current culture's calendar with the first-four-day rule.
 * When week 1 begins in December its start is clamped to 1 January, and when the calendar splits a
 * week at year end its end stops at the last day sharing the input's week number. The
 * year-and-week overloads locate a date inside the requested week and reuse the same logic.
 */
using System;

namespace Util
{
    public class S_Fechas
    {
        /// <summary>
        /// The time of day is dropped first, then Day - 1 days are subtracted to reach day 1; the
        /// 17th, for example, goes back 16 days.
        /// </summary>
        public DateTime getPrimerDiadelMes(DateTime dtDate)
        {
            DateTime dtFrom = dtDate.Date;
            dtFrom = dtFrom.AddDays(-(dtFrom.Day - 1));
            return dtFrom;
        }

        /// <summary>
        /// Uses the current year; a month outside 1 to 12 makes the DateTime constructor throw.
        /// </summary>
        public DateTime getPrimerDiadelMes(int iMonth)
        {
            DateTime dtTemp = DateTime.Now;
            dtTemp = new DateTime(dtTemp.Year, iMonth, 1);
            DateTime dtFrom = dtTemp.Date;
            dtFrom = dtFrom.AddDays(-(dtFrom.Day - 1));
            return dtFrom;
        }

        /// <summary>
        /// Moving a month ahead and then back by the new day number lands on the last day of the
        /// original month: the 15th goes to the 15th of the next month and back 15 days. AddMonths
        /// clamps, so the 31st before a 30-day month becomes the 30th, and going back 30 days still
        /// ends on the 31st.
        /// </summary>
        public DateTime getUltimoDiadelMes(DateTime dtDate)
        {
            DateTime dtTo = dtDate.Date;
            dtTo = dtTo.AddMonths(1);
            dtTo = dtTo.AddDays(-(dtTo.Day));
            return dtTo;
        }

        /// <summary>
        /// Same arithmetic applied to day 1 of the given month in the current year; an invalid
        /// month throws.
        /// </summary>
        public DateTime getUltimoDiadelMes(int iMonth)
        {
            DateTime dtTemp = DateTime.Now;
            dtTemp = new DateTime(dtTemp.Year, iMonth, 1);
            DateTime dtTo = dtTemp.Date;
            dtTo = dtTo.AddMonths(1);
            dtTo = dtTo.AddDays(-(dtTo.Day));
            return dtTo;
        }

        ///<summary>Funcion que devuelve la fecha correspondiente al primer dia de la seman de una fecha pasada como parametro</summary>
        public DateTime getPrimerDiaSemana(DateTime fecha)
        {
            DateTime primerSemana = fecha;


            //obtengo el numero de semana de la fecha
            string IDsemanafecha = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(fecha,
                                   System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                                   DayOfWeek.Monday).ToString();
            //me posiciono en el primer dia de la semana
            while (primerSemana.DayOfWeek != DayOfWeek.Monday)
            {
                // Steps back at most six days and keeps the time of day of fecha; a Monday is
                // returned unchanged.
                primerSemana = primerSemana.AddDays(-1);

            }

            // In the first week of January, jueves is moved to the Thursday of fecha's
            // Monday-to-Sunday week. Sunday first becomes Saturday, Friday and Saturday walk back,
            // and Monday to Wednesday walk forward.
            DateTime jueves = fecha;
            //tengo que encontrar el jueves mas cercano
            if (fecha.Month == 1 && fecha.Day <= 7)
            {
                if (jueves.DayOfWeek == DayOfWeek.Sunday)
                    jueves = jueves.AddDays(-1);

                while (jueves.DayOfWeek > DayOfWeek.Thursday)
                {
                    jueves = jueves.AddDays(-1);

                    if (jueves.DayOfWeek == DayOfWeek.Thursday)
                    {
                        break;
                    }
                }

                while (jueves.DayOfWeek < DayOfWeek.Thursday)
                {
                    jueves = jueves.AddDays(1);

                    if (jueves.DayOfWeek == DayOfWeek.Thursday)
                    {
                        break;
                    }
                }
                string semanaJueves = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(jueves,
                                       System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                                       DayOfWeek.Monday).ToString();
                // A Thursday on the 1st to the 4th of January marks week 1 as starting in December
                // or on the 1st itself, so the start is clamped to 1 January. For a Wednesday 1
                // January, the Monday is 30 December and the Thursday is the 2nd, so 1 January is
                // returned. A Friday 1 January has its Thursday on 31 December and keeps the
                // December Monday.
                if (jueves.DayOfWeek == DayOfWeek.Thursday && IDsemanafecha == semanaJueves)
                {
                    if (jueves.Day <= 4)
                        primerSemana = DateTime.Parse("01-01-" + fecha.Year.ToString());
                }
            }


            return primerSemana;
        }

        ///<summary>Funcion que devuelve la fecha correspondiente al primer dia de la seman de un año y una semana pasados como parametros</summary>        
        public DateTime getPrimerDiaSemana(int anio, int semana)
        {


            // Example: when 1 January is a Friday it belongs to the previous year's last week, so
            // week 1 is sought from the 8th, whose Monday is the 4th.
            DateTime firstWeek = DateTime.Parse("01-01-" + anio.ToString());
            //si el 1 de enero es de la ultima semana del año anterior, la semana 1 empieza una semana despues
            if (System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(firstWeek, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday) > 1)
                firstWeek = firstWeek.AddDays(7);
            // Moving by whole weeks keeps the weekday, so firstWeek falls somewhere inside the
            // requested week.
            firstWeek = firstWeek.AddDays((semana - 1) * 7);


            //obtengo la semana de la fecha
            string IdSemanaFecha = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(firstWeek,
                                  System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                                  DayOfWeek.Monday).ToString();

            DateTime primerSemana = firstWeek;
            while (primerSemana.DayOfWeek != DayOfWeek.Monday)
            {
                primerSemana = primerSemana.AddDays(-1);
            }


            DateTime jueves = firstWeek;


            // Only week 1 can reach this branch. The same Thursday test as in the date overload
            // clamps its start, so when 1 January is a Wednesday, week 1 starts on the 1st rather
            // than on 30 December.
            if (firstWeek.Month == 1 && firstWeek.Day <= 7)
            {
                if (jueves.DayOfWeek == DayOfWeek.Sunday)
                    jueves = jueves.AddDays(-1);

                while (jueves.DayOfWeek > DayOfWeek.Thursday)
                {
                    jueves = jueves.AddDays(-1);

                    if (jueves.DayOfWeek == DayOfWeek.Thursday)
                    {
                        break;
                    }
                }

                while (jueves.DayOfWeek < DayOfWeek.Thursday)
                {
                    jueves = jueves.AddDays(1);

                    if (jueves.DayOfWeek == DayOfWeek.Thursday)
                    {
                        break;
                    }
                }
                string semanaJueves = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(jueves,
                                      System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                                      DayOfWeek.Monday).ToString();
                if (jueves.DayOfWeek == DayOfWeek.Thursday && IdSemanaFecha == semanaJueves)
                {
                    if (jueves.Day <= 4)
                        primerSemana = DateTime.Parse("01-01-" + firstWeek.Year.ToString());
                }
            }

            return primerSemana;
        }

        ///<summary>Funcion que devuelve la fecha correspondiente al ultimo dia de la seman de una fecha pasada como parametro</summary>
        public DateTime getUltimoDiaSemana(DateTime fecha)
        {
            DateTime ultimaSemana = fecha;


            while (ultimaSemana.DayOfWeek != DayOfWeek.Sunday)
            {
                // Walks forward to the Sunday that ends fecha's Monday-based week.
                ultimaSemana = ultimaSemana.AddDays(1);

            }
            string IDultimosemana = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(ultimaSemana,
                                    System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                                    DayOfWeek.Monday).ToString();
            string IDsemanaFecha = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(fecha,
                                   System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                                   DayOfWeek.Monday).ToString();

            while (IDultimosemana != IDsemanaFecha)
            {

                // Backs off one day at a time while the calendar gives that day a different week
                // number from fecha, which can happen at the turn of the year. The loop stops on
                // the last day sharing fecha's number, and at worst on fecha itself.
                ultimaSemana = ultimaSemana.AddDays(-1);
                IDultimosemana = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(ultimaSemana,
                                 System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                                 DayOfWeek.Monday).ToString();

            }


            return ultimaSemana;
        }

        ///<summary>Funcion que devuelve la fecha correspondiente al ultimo dia de la seman de un año y una semana pasados como parametros</summary>        
        public DateTime getUltimoDiaSemana(int anio, int semana)
        {


            // The start may be 1 January rather than a Monday; walking forward from it still
            // reaches the Sunday of the same week.
            DateTime fecha = getPrimerDiaSemana(anio, semana);
            return getUltimoDiaSemana(fecha);
        }
    }
}
