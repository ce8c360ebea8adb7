/*
 * Console program that opens a file read-only and shows it in chunks of up to 400 bytes, printed
 * as space-separated binary, hexadecimal or decimal values. Main keeps all state in locals: the
 * open stream and the run flag in a Parameters value, the chunk size, the output base, the file
 * name, one shared 400-byte buffer and shortOfChunk. On each loop pass it either forces the file
 * prompt while no file has been opened yet, or reads one menu key and dispatches on it. The
 * reading options work from the stream's Position, which every read advances, so "next" simply
 * reads on and "previous" seeks back from there. EndProgram closes the stream and clears the run
 * flag, which ends the loop.
 */
namespace ReadingFileByBytes
{
    using System;
    using System.IO;
    
    //Программа для чтения файла в байтах
    class ReadingFileByBytes
    {
        /// <summary>
        /// Bundles the run flag and the stream so EndProgram can close the stream and stop the loop
        /// through a single ref argument.
        /// </summary>
        struct Parameters
        {
            public bool work;
            public FileStream fileStream;
        }

        enum Systems { Bin, Hex, Dec }; //Выбор системы вывода

        static void Main()
        {
            Console.SetWindowSize(150, 45);

            Parameters p;
            p.fileStream = null;
            int bytesForReading = 400;
            Systems systemsForOutput = Systems.Dec;
            string nameOfFile = null;
            // Sized at 400 to match the largest chunk size option 5 accepts, so a chunk always
            // fits in this one reused buffer.
            byte[] bytesRead = new byte[400];
            // Written at row 9 to blank earlier output below the nine menu lines; 4000 spaces in a
            // 150-column window cover about 26 rows.
            string del = new string(' ', 4000);
            // Carries an error message from a failed file open to the next loop pass, where it is
            // printed after the screen area is cleared.
            string mes = null;
            // How many bytes the last read fell short of a full chunk: more than 0 only after the
            // last chunk of the file was shorter than bytesForReading.
            int shortOfChunk = 0;

            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("Варинты действий:");
            Console.WriteLine("1.Читать файл с начала");
            Console.WriteLine("2.Читать следующую часть");
            Console.WriteLine("3.Читать предыдущую часть");
            Console.WriteLine("4.Изменить систему выводы (по умолчанию Десятичная)");
            Console.WriteLine("5.Изменить количество байтов для чтения за 1 раз (по умолчанию 400)");
            Console.WriteLine("6.Выбрать другой файл");
            Console.WriteLine("7.Изменить позицию в файле для чтения");
            Console.WriteLine("8.Закрыть программу");
            p.work = true;

            while (p.work)
            {
                char settingFile = '0';

                // Until a file has opened, no menu key is read and option 6 is forced, so the user
                // must give a path first; this also keeps options 1–3 and 7 from using a null
                // stream.
                if (nameOfFile == null)
                {
                    settingFile = '6'; 
                    Console.SetCursorPosition(0, 9);
                    Console.WriteLine(del);
                    Console.SetCursorPosition(0, 9);
                    
                    if (mes != null)
                    {
                        Console.WriteLine(mes);
                        mes = null;
                    }
                }
                else if (nameOfFile != null)
                {
                    // Reached after a later file open failed: the error is shown together with a
                    // note that the earlier file is still in use.
                    if(mes != null)
                    {
                        Console.WriteLine(mes);
                        Console.WriteLine("Файл для работы остался прежним!");
                        mes = null;
                    }
                    
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Введите число, чтобы выбрать, что необходимо сделать:");
                    Console.ResetColor();
                    // The key is read without echo, and the output area is cleared only after the
                    // key press, so each action's output replaces the previous one.
                    settingFile = Console.ReadKey(true).KeyChar;
                    
                    Console.SetCursorPosition(0, 9);
                    Console.WriteLine(del);
                    Console.SetCursorPosition(0, 9);
                }

                switch (settingFile) 
                {
                    case '1':
                    case '2':
                    case '3':
                        try
                        {
                            if (settingFile == '1') p.fileStream.Seek(0, SeekOrigin.Begin); //Перенесение курсора на начало потока для чтения файла
                            if (settingFile == '3')
                            {
                                // Stepping back two chunks is needed because the previous read
                                // already moved the position one chunk forward, or less by
                                // shortOfChunk when it read the shorter last chunk. With position
                                // 800 and chunk 400, it moves to 0 and rereads bytes 0–399. If that
                                // would go below zero, it starts at the beginning instead.
                                if (p.fileStream.Position - 2 * bytesForReading + shortOfChunk < 0) p.fileStream.Seek(0, SeekOrigin.Begin);
                                else p.fileStream.Position = p.fileStream.Position - 2 * bytesForReading + shortOfChunk;
                            }
                            
                            // Bytes left from the current position to the end of the file; it is
                            // used only in the branch where that count is at most bytesForReading,
                            // so it fits the buffer.
                            int el = (int)(p.fileStream.Length - p.fileStream.Position); //Расчет количества элементов для необходимого количества байтов на каждой системе счислениия

                            // At the end of the file nothing is read and shortOfChunk keeps its
                            // value, so option 3 still steps back correctly afterwards.
                            if (p.fileStream.Position == p.fileStream.Length) { Console.WriteLine("Достигнут конец файла\nЧтение невозможно"); }

                            else if (p.fileStream.Length - p.fileStream.Position <= bytesForReading) //Случай, когда надо прочитать часть файла
                            {
                                // Example: length 1000, position 800, chunk 400 gives el = 200, so
                                // bytes 800–999 are read and shortOfChunk becomes 200; option 3
                                // then moves to 1000 − 800 + 200 = 400 and rereads bytes 400–799.
                                p.fileStream.Read(bytesRead, 0, el);
                                shortOfChunk = bytesForReading - el;

                                switch (systemsForOutput)
                                {
                                    case Systems.Bin:
                                        // Convert.ToString with base 2 or 16 adds no leading
                                        // zeros, so byte 5 prints as "101" in binary and byte 255
                                        // as "ff" in hex.
                                        for (int i = 0; i < el; i++) { Console.Write(Convert.ToString(bytesRead[i], 2) + " "); } //из десятичной в двоичную
                                        break;
                                    case Systems.Dec:
                                        for (int i = 0; i < el; i++) { Console.Write(bytesRead[i] + " "); }
                                        break;
                                    case Systems.Hex:
                                        for (int i = 0; i < el; i++) { Console.Write(Convert.ToString(bytesRead[i], 16) + " "); }//из десятичной в шестнадцатиричную
                                        break;
                                }
                                Console.WriteLine();
                                Console.WriteLine("Достигнут конец файла"); //Вывод сообщения о достижении конца файла на случай, если требуется прочитать автоматически менее чем bytesForReading байтов
                            }
                            else //Случай, когда надо прочитать bytesForReading байтов
                            {
                                // A full chunk leaves shortOfChunk at 0, so stepping back goes
                                // exactly two whole chunks.
                                p.fileStream.Read(bytesRead, 0, bytesForReading);
                                shortOfChunk = 0;

                                switch (systemsForOutput)
                                {
                                    case Systems.Bin:
                                        for (int i = 0; i < bytesForReading; i++) { Console.Write(Convert.ToString(bytesRead[i], 2) + " "); } //из десятичной в двоичную
                                        break;
                                    case Systems.Dec:
                                        for (int i = 0; i < bytesForReading; i++) { Console.Write(bytesRead[i] + " "); }
                                        break;
                                    case Systems.Hex:
                                        for (int i = 0; i < bytesForReading; i++) { Console.Write(Convert.ToString(bytesRead[i], 16) + " "); }//из десятичной в шестнадцатиричную
                                        break;
                                }
                                Console.WriteLine();
                            }
                        }
                        catch (IOException ex)
                        {
                            // IOException messages get a read-error prefix; any other exception,
                            // for example from a stream that was closed, is shown with its message
                            // only.
                            Console.WriteLine("Ошибка чтения. " + ex.Message);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                        
                        break;
                    case '4':
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Введите цифру, соответствующую необходимой системе вывода:");
                        Console.WriteLine("1.Двоичная\n2.Шестнадцатиричная\n3.Десятичная");
                        // Any key other than 1, 2 or 3 leaves the output base unchanged.
                        char settingSystems = Console.ReadKey(true).KeyChar;
                        if (settingSystems == '1')
                        {
                            systemsForOutput = Systems.Bin;
                            Console.WriteLine(" - Изменено на Двоичная");
                        }
                        else if (settingSystems == '2')
                        {
                            systemsForOutput = Systems.Hex;
                            Console.WriteLine(" - Изменено на Шестнадцатиричная");
                        }
                        else if (settingSystems == '3')
                        {
                            systemsForOutput = Systems.Dec;
                            Console.WriteLine(" - Изменено на Десятичная");
                        }
                        else Console.WriteLine("Введено неверное значение. Изменений в систму не внесено");
                        Console.ResetColor();
                        break;
                    case '5':
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.Write("Введите необходимое количество байтов для чтения (от 1 до 400): ");
                        Console.ResetColor();
                        // Input that is not a number, or falls outside 1–400, keeps the old chunk
                        // size; the upper bound matches the buffer length.
                        if (int.TryParse(Console.ReadLine(), out int settingBytes))
                        {
                            if (settingBytes >= 1 && settingBytes <= 400)
                            {
                                bytesForReading = settingBytes;
                                Console.WriteLine("Введено новое значение: " + bytesForReading);
                            }
                            else Console.WriteLine("Введено неверное значение");
                        }
                        else Console.WriteLine("Введено неверное значение");
                        break;
                    case '6':
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.Write("Введите ссылку на файл или введите 8 для выхода из программы: ");
                        Console.WriteLine();
                        Console.ResetColor();
                        string enteredName = Console.ReadLine();
                        // Entering 8 here stops the program, which is the only way out before a
                        // file has opened, because the menu key is not read until then.
                        if (enteredName == "8") { EndProgram(ref p); }
                        else
                        {
                            try
                            {
                                // nameOfFile changes, and the previous stream is closed, only after
                                // the new stream opens without an exception, so a failed open keeps
                                // the previous file.
                                FileStream oldStream = p.fileStream;
                                // FileMode.Open throws if the file does not exist; the exception
                                // is caught below and its message is stored in mes for the next
                                // pass.
                                p.fileStream = new FileStream(enteredName, FileMode.Open, FileAccess.Read);
                                if (oldStream != null) oldStream.Close();
                                Console.WriteLine("Файл открыт");
                                // The name is set only after a successful open, so nameOfFile
                                // being non-null means a stream is open.
                                nameOfFile = enteredName;
                            }
                            catch (IOException ex)
                            {
                                mes = "Ошибка чтения. " + ex.Message;
                            }
                            catch (Exception ex)
                            {
                                mes = ex.Message;
                            }
                        }
                        break;
                    case '7':
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.Write("Введите необходимую позицию для чтения (число больше или равное нулю): ");
                        Console.ResetColor();
                        if (long.TryParse(Console.ReadLine(), out long settingPosition))
                        {
                            // The requested position is clamped to the file: for a 1000-byte file,
                            // 5000 becomes 1000 (end of file, so the next read prints the
                            // end-of-file message) and −3 becomes 0. The length check comes first,
                            // so only values below the length reach the other branches.
                            if (p.fileStream.Length <= settingPosition) 
                            {
                                p.fileStream.Position = p.fileStream.Length;
                                Console.WriteLine("Установлена позиция " + p.fileStream.Position);
                                Console.WriteLine("Достигнут конец файла");
                            }
                            else if (settingPosition >= 0) 
                            { 
                                p.fileStream.Position = settingPosition;
                                Console.WriteLine("Установлена позиция " + p.fileStream.Position);
                            }
                            else if (settingPosition < 0) 
                            { 
                                p.fileStream.Position = 0;
                                Console.WriteLine("Установлена позиция " + p.fileStream.Position);
                            }
                        }
                        else Console.WriteLine("Введено неверное значение");
                        break;
                    case '8':
                        EndProgram(ref p);
                        break;
                    default:
                        // Covers any key that is not a menu option; the loop then asks again.
                        Console.WriteLine("Введено неверное значение!");
                        break;
                }
            }
        }

        //Метод для завершения работы программы с освобождением ресурсов
        private static void EndProgram(ref Parameters parametrs)
        {
            // Clearing work does not stop the loop at once; the current pass finishes and the
            // while condition ends it.
            if (parametrs.fileStream != null) parametrs.fileStream.Close();
            Console.WriteLine("Файл закрыт, русерсы освобождены");
            parametrs.work = false;
        }
    }
}
