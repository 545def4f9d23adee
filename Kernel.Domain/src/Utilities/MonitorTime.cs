/*
 * Times stretches of work by recording named checkpoints with the local clock and writing the gaps
 * between consecutive checkpoints to a CSV file. AddCheckpoint can be called any number of times.
 * Save then sorts the checkpoints by time, pairs each with the next, and sums the seconds of pairs
 * that share a label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Kernel.Domain.Utilities
{
    public class MonitorTime
    {
        private List<CheckPoint> CheckPoints { get; set; }
        public MonitorTime()
        {
            CheckPoints = new List<CheckPoint>();
        }

        public void AddCheckpoint(string name)
        {
            CheckPoints.Add(new CheckPoint() { Name = name, DateTime = DateTime.Now });
        }

        private List<Tuple<string, double>> GenerateRecords()
        { 
            // Sorting replaces the stored list, so pairs follow time order rather than call order.
            CheckPoints = CheckPoints.OrderBy(cp => cp.DateTime).ToList();
            List<Tuple<string, double>> list = new List<Tuple<string, double>>();
            // With none or one checkpoint there is no gap, so the file gets only its header line.
            if (CheckPoints.Count <= 1)
            {
                return new List<Tuple<string, double>>();
            }
            for (int i = 0; i < (CheckPoints.Count() - 1); i++)
            {
                list.Add(new Tuple<string, double>(CheckPoints[i].Name + " -> " + CheckPoints[i + 1].Name, (CheckPoints[i + 1].DateTime - CheckPoints[i].DateTime).TotalSeconds));
            }
            return list;
        }

        public void Save(string prefix, string formatDate, string folderPath)
        {
            if (File.Exists(folderPath) && File.GetAttributes(folderPath) == FileAttributes.Directory)
            {
                throw new FileNotFoundException(folderPath + " not exists or this is a File");
            }
            List<Tuple<string, double>> records = GenerateRecords();
            // File name is the prefix, a dash, the current time formatted with formatDate, and
            // .csv, inside folderPath.
            StreamWriter fileWriter = new StreamWriter(Path.Combine(folderPath, prefix + "-" + DateTime.Now.ToString(formatDate) + ".csv"));
            fileWriter.WriteLine("Intervalo, Tiempo");   
            // Equal labels are summed: A at 0 s, B at 1.5 s, A at 2 s and B at 4 s give A -> B 3.5
            // and B -> A 0.5.
            foreach(Tuple<string, double> record in records.GroupBy(x => x.Item1).Select(x => new Tuple<string, double>(x.Key, x.Sum(y => y.Item2))).ToList()) 
            { 
                // F8 with the invariant culture writes no group separator and uses a decimal
                // point, so the value adds no commas to the row.
                fileWriter.WriteLine(record.Item1 + ", " + record.Item2.ToString("F8", CultureInfo.InvariantCulture));
            }
            fileWriter.Close();
        }

    }

    class CheckPoint
    {
        public string Name { get; set; }
        public DateTime DateTime { get; set; }
    }
}
