/*
 * Translates between the warehouse database and the binary packets of a point-of-sale terminal
 * protocol. Incoming packets (invoices, stock counts, receipts, price and stock queries, file
 * transfers) are parsed field by field with a running index and turned into business documents
 * that are committed. Outgoing reference tables are built in one shared frame: 21 reserved header
 * bytes are patched once the records are appended. SpisIzTable compares the terminal's per-table
 * revision array TabReviz with the server's revisions to pick the tables to send, and TablCen
 * writes a revision back into that array. The methods share only the two encodings and the local
 * epoch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;

namespace Warehouse.Presentation
{
	internal class PrepiParseData
	{
		/// <summary>
		/// cp866 is a one-byte-per-character code page, so byte offsets in an encoded string match
		/// character positions; Get866bytes and every length-prefixed string field rely on that.
		/// </summary>
		public static System.Text.Encoding cp866 = System.Text.Encoding.GetEncoding("cp866"); 
		public static System.Text.Encoding utf8 = System.Text.Encoding.GetEncoding("utf-8"); 
        /// <summary>
        /// Epoch for every timestamp in the protocol: terminal times arrive as unsigned seconds
        /// since midnight of this date in local time, and outgoing dates are turned back into
        /// seconds from it. A received value of 0 equals this field exactly, which the parsers
        /// treat as "no date" and replace with today.
        /// </summary>
        public static DateTime m_datn = new DateTime(1970, 1, 1,0, 0, 0,DateTimeKind.Local);


        /// <summary>
        /// //Подсчет контрольной суммы по алгоритму CRC-16-CCITT X.25
        /// </summary>
        /// <param name="data">массив данных с которого считывается контрольная сумма</param>
        /// <param name="ofs">начальная позиция</param>
        /// <param name="len">длина области</param>
        /// <returns></returns>
        public static UInt16 CRC16(byte[] data, int ofs, int len) 
		{
			ushort crc;
			ushort crctemp = 0x0000; 
			for (int i = ofs; i < ofs+len; i++) 
			{
				crctemp ^= data[i];
				// Masking to 8 bits keeps crc in 0..255, so the three shifts below place its bits
				// at the intended positions of the 16-bit result.
				crc = (ushort)((crctemp ^ (crctemp<<4))&0x00FF) ;
				crctemp = (ushort)((crctemp >> 8) ^ (crc<<8) ^ (crc<<3) ^ (crc>>4)); 
			}
			return crctemp; 
		}
		
		/// <summary>
        /// Преобразование обычной строки в строку в кодировке cp866
        /// При этом символы I i иногда меняются на другие (специфический симпом сервера терминала PREPI)
        /// чтобы этого избежать, эти симолы заменяются на принимаемые соверщенно без проблем I i
		/// </summary>
		/// <param name="str">обычная строка</param>
		/// <returns>строка в кодировке cp866</returns>
		public static byte[] Get866bytes(string str) 
		{
			byte[] buff;
			int index=0;
			buff = cp866.GetBytes(str);

			while((index=str.IndexOf('І',index))!=-1) 
			{
				buff[index]=0x49;
				// Steps past the match so IndexOf continues after it instead of finding the same
				// character again.
				index++;
			}
			// Reset so the second scan, for the small letter, starts from the beginning again.
			index=0;
			while((index=str.IndexOf('і',index))!=-1) 
			{
				buff[index]=0x69;
				index++;
			}
			return buff;
		}
		/// <summary>
		/// //Формирование и пересылка таблицы ревизий со списками требующими обновления полями
		/// </summary>
		/// <param name="postm">Данные о терминале для которого запрощена процедура</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns>статус команды</returns>
		public static byte SpisIzTable(POSterm postm, ref string  message, out byte[] buff) 
		{
			// Project filter passed unchanged to the goods revision queries below.
			string SpProekts= postm.SpIdProekt();
			List<byte> sdata = new List<byte>();
			
			int kol=1;
			
			// 1) Список групп товаров
			int nomrev = BusinessDomain.DataAccessProvider.MnrevGoodsGroups();
			byte id=0x01;
			int index;
			// Table id n occupies bytes (n-1)*4 to (n-1)*4+3, so table 1 is bytes 0..3. The table
			// ids here match the ids the builders write at byte 12 of their frames.
			index=(id-1)*4;
			int nomrev1=BitConverter.ToInt32(postm.TabReviz,index);
			
			if(nomrev>nomrev1) 
			{
				kol++;
				sdata.Add(id);
			}
			
			// 2) Список товаров
			nomrev = BusinessDomain.DataAccessProvider.MnrevGoods(SpProekts);
			id=0x02;
			index=(id-1)*4;
			nomrev1=BitConverter.ToInt32(postm.TabReviz,index);
			
			if(nomrev>nomrev1) 
			{
				kol++;
				sdata.Add(id);
			}

			// 3) Список цен товаров
			nomrev = BusinessDomain.DataAccessProvider.MnrevGoods(SpProekts);
			id=20;
			// 80 is only a revision slot; it is never added to the reply, and TablCen is what
			// advances it.
			byte id1=80;
			index=(id-1)*4;
			nomrev1=BitConverter.ToInt32(postm.TabReviz,index);

			if(nomrev>nomrev1) 
			{
				kol++;
				sdata.Add(id);
			}
			else 
			{
				nomrev=BusinessDomain.DataAccessProvider.MnrevCenaGoods(SpProekts);
				index=(id1-1)*4;
				nomrev1=BitConverter.ToInt32(postm.TabReviz,index);
				if(nomrev>nomrev1) 
				{
					kol++;
					sdata.Add(id);
				}
			}

			// 3.1) Список новых цен товаров
			nomrev=BusinessDomain.DataAccessProvider.MnrevGoods(SpProekts);
			id=21;
			index=(id-1)*4;
			nomrev1=BitConverter.ToInt32(postm.TabReviz,index);
			if(nomrev>nomrev1) 
			{
				kol++;
				sdata.Add(id);
			}
			// 4) Список операторов
			nomrev=BusinessDomain.DataAccessProvider.MnrevOperPos();
			id=4;
			index=(id-1)*4;
			nomrev1=BitConverter.ToInt32(postm.TabReviz,index);
			if(nomrev>nomrev1) 
			{
				kol++;
				sdata.Add(id);
			}
			// 5) Список форм оплаты
			nomrev=BusinessDomain.DataAccessProvider.MnrevPaymentMethod();
			id=5; 
			index=(id-1)*4;
			nomrev1=BitConverter.ToInt32(postm.TabReviz,index);
			if(nomrev>nomrev1) 
			{
				kol++;
				sdata.Add(id);
			}
			// 6)Список партнеров
			nomrev=BusinessDomain.DataAccessProvider.MnrevPartners(); 
			// Table ids need not be consecutive: partners use slot 32, bytes 124..127.
			id=32; 
			index=(id-1)*4;
			nomrev1=BitConverter.ToInt32(postm.TabReviz,index);
			if(nomrev>nomrev1) 
			{
				kol++;
				sdata.Add(id);
			}
			// 7) Список выпускаемых инф.карт
			nomrev=BusinessDomain.DataAccessProvider.MnrevInfKart();
			id=9; 
			index=(id-1)*4;
			nomrev1=BitConverter.ToInt32(postm.TabReviz,index);
			if(nomrev>nomrev1) 
			{
				kol++;
				sdata.Add(id);
			}

			// 8 frame bytes, kol payload bytes and 2 trailing zero bytes. Example: tables 1 and 4
			// outdated give kol 3 and a 13-byte buffer with 3 in bytes 4..7, count 2 in byte 8,
			// ids 1 and 4 in bytes 9 and 10, and zeros in bytes 11..12.
			buff=new byte[10+kol];
			BitConverter.GetBytes(kol).CopyTo(buff,4);
			// With nothing outdated kol stays 1 and byte 8 stays 0, so the reply is an 11-byte
			// frame with an empty list.
			if(kol>1) 
			{
				buff[8]=(byte)(kol-1);
				sdata.ToArray().CopyTo(buff,9);
			}
			return 3;
		}

		/// <summary>
		/// Обработка данных от терминала полученных в ходе процедуры ввода приходной накладной/возврата поставщику
		/// </summary>
		/// <param name="data">данные</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <returns>Возвращает код возврата для терминала</returns>
		public static byte ZapPrihod(POSterm postm, byte[] data, ref string  message) 
		{
			int index=0;
			// Id fields are 16 bytes wide on the wire; only the first 4 are read as an Int32, so
			// the index skips 16. BitConverter reads in the machine's byte order.
			int kodPost=BitConverter.ToInt32(data,index);index+=16;
			int kodGruppa=BitConverter.ToInt32(data,index);index+=16;
			// Three one-byte flags follow, nonzero meaning true: the first selects return to
			// supplier, the second triggers AddVAT on the document, the third says the prices
			// already include VAT.
			byte naklVal=data[index];
			bool NaklVal=(naklVal>0)?true:false;
			index+=1;
			byte vsekBalNULL=data[index];
			bool VsekBalNULL=(vsekBalNULL>0)?true:false;
			index+=1;
			byte vnNalogs=data[index];
			bool VnNalogs=(vnNalogs>0)?true:false;
			index+=1;
			// The invoice number is a one-byte length followed by that many cp866 bytes, so it is
			// at most 255 bytes.
			int len1=(int)data[index];
			index+=1;
			String invoiceNumber = cp866.GetString(data,index,len1);
			index+=len1;
			// Seconds since the local epoch; zero maps exactly to m_datn, which later means "use
			// today".
			UInt32 tim=BitConverter.ToUInt32(data,index);
			DateTime Time=m_datn.AddSeconds(tim);
			index+=4;
			tim=BitConverter.ToUInt32(data,index);
			DateTime deftime=m_datn.AddSeconds(tim);
			index+=4;
			
			// The terminal may have two registers (IdFkassa and IdnFkassa); each contributes a
			// warehouse and a byte list of project ids. A register id of 0 or less, or one not
			// found, leaves an empty project list and warehouse 0.
			int idf1=postm.IdFkassa;
			int idnf1=postm.IdnFkassa;
			byte[] SpProekts1 = new byte[0]; 
			byte[] SpProekts2 = new byte[0]; 
			int iSkl1=0;
			int iSkl2=0;
			if(idf1>0) 
			{
				Kassa kas = Kassa.GetById(idf1);
				if(kas!=null) 
				{
					iSkl1=kas.IdSklad;
					SpProekts1 = kas.Proekts;
				}			
			}
			if(idnf1>0) 
			{
				Kassa kas = Kassa.GetById(idnf1);
				if(kas!=null) 
				{
					iSkl2=kas.IdSklad;
					SpProekts2 = kas.Proekts;
				}			
			}
			// Only when both ids are non-positive is this an error; one usable register is enough.
			if(idf1<=0 && idnf1<=0) 
			{
				message=" Ошибка : отсутствуют кассы для данного терминала ";
				return 228;
			}
			
			// Warehouse for the whole document; 0 means not yet chosen, and the first line fixes
			// it.
			int iSkl=0;
			
			Purchase pur = new Purchase();
			RetPurchase retpur = new RetPurchase();
			
			// Two header values precede the line count len2, which alone drives the loop.
			int count1 = BitConverter.ToInt32(data,index);index+=4;
			int count = data[index];index+=1;
			int len2 = BitConverter.ToInt32(data,index);index+=4;
			double sumtrans=0.0;
			for (int i=0;i<len2;i++) 
			{
				// Each line: 4-byte line number, 16-byte item id, length-prefixed description,
				// then six unsigned 32-bit values in fixed order. The index must advance past
				// every field in this order, or every following field is misread.
				UInt32 ustr1 = BitConverter.ToUInt32(data,index);index+=4;
				int tovar_id = BitConverter.ToInt32(data,index);index+=16;
				int lendescr2 = (int)data[index];index+=1;
				String descr2 = cp866.GetString(data,index,lendescr2);index+=lendescr2;
				
				UInt32 ucoldokum = BitConverter.ToUInt32(data,index);index+=4;
				UInt32 ucolupak = BitConverter.ToUInt32(data,index);index+=4;
				UInt32 ucenaPost = BitConverter.ToUInt32(data,index);index+=4;
				UInt32 ucoltovar = BitConverter.ToUInt32(data,index);index+=4;
				UInt32 uvsekSummaNDS = BitConverter.ToUInt32(data,index);index+=4;
				UInt32 ucenaRozn = BitConverter.ToUInt32(data,index);index+=4;
				// A line given in packs carries the price per pack and the quantity in packs, so
				// both are converted to single units. Integer division truncates: price 1000 for a
				// pack of 12 with quantity 2 becomes 83 and 24.
				if(ucoldokum>1) 
				{
					ucenaPost=ucenaPost/ucoldokum;
					ucoltovar=ucoltovar*ucoldokum;
				}

				Item tovar=Item.GetById(tovar_id);
				if(tovar==null) 
				{
					message=" Приходная накладная № "+invoiceNumber+" товар с ID "+tovar_id.ToString()+" отсутствует в базе ";
					return 228;
				}

				// Prices arrive in hundredths: 83 becomes 0.83.
				double cenaPost=System.Convert.ToDouble(ucenaPost)/100.0;	
				double coltovar=System.Convert.ToDouble(ucoltovar); 
				// For items with Delim set, quantities arrive in thousandths: 1500 means 1.5.
				if(tovar.Delim>0) coltovar=coltovar/1000.0; //Если непотульный товар делим на 1000
				
				double discPerc=(System.Convert.ToDouble(uvsekSummaNDS)/100.0);
				double cenaRozn=(System.Convert.ToDouble(ucenaRozn)/100.0);

				long vatgroup = tovar.VatGroupId;
				VATGroup vat = VATGroup.GetById(vatgroup);
				double val_nds=0.0;
				// VatValue is a percent: 20 becomes 0.2; a missing VAT group counts as 0%.
				if(vat!=null) val_nds=(double)vat.VatValue/100.0;
							
				// When the terminal sends prices without VAT they are grossed up: 10.00 at 20%
				// becomes 12.00.
				if(!VnNalogs) cenaPost *=(1.0+val_nds);
				
				// The selling price comes from the item record, not from the terminal's retail
				// field.
				double cena=tovar.RetailPrice;
				if(NaklVal==false) 
				{
					// Details[i] addresses the row just added, which holds because exactly one row
					// is appended per line to an empty list. VATIn extracts the VAT share of the
					// gross price: 12.00 * 0.2 / 1.2 = 2.00.
					pur.Details.AddNew();
					pur.Details[i].ItemId = tovar.Id;
					pur.Details[i].Quantity = coltovar;
					pur.Details[i].PriceIn = (Double)cenaPost;
					pur.Details[i].PriceOut = (Double)cena;
					pur.Details[i].VATIn = cenaPost*(val_nds/(1.0+val_nds));
				}
				else 
				{
					retpur.Details.AddNew();
					retpur.Details[i].ItemId = tovar.Id;
					retpur.Details[i].Quantity = coltovar;
					retpur.Details[i].PriceIn = (Double)cenaPost;
					retpur.Details[i].PriceOut = (Double)cena;
					retpur.Details[i].VATIn = cenaPost*(val_nds/(1.0+val_nds));
				}
				// Running total of rounded line amounts; it becomes the single payment amount.
				sumtrans+=Currency.Round(cenaPost*coltovar,PriceType.Purchase);
				
				int idProekt = tovar.ProektId;
				Proekt proekt = Proekt.GetById(idProekt);
				if(proekt==null) 
				{
					message=" Ошибка : проект с кодом "+idProekt.ToString()+" отсутствует в базе ";
					return 228;
				}
				bool bprpr1=false;
				int lenp1 = SpProekts1.Length;
				// Project ids are compared as bytes, so an id above 255 is compared by its low
				// byte only.
				for(int j=0;j<lenp1;j++) if(SpProekts1[j]==(byte)idProekt) bprpr1=true;
				bool bprpr2=false;
				int lenp2 = SpProekts2.Length;
				for(int j=0;j<lenp2;j++) if(SpProekts2[j]==(byte)idProekt) bprpr2=true;
				if(!bprpr1 && !bprpr2)  
				{
					message=" Ошибка : проект с кодом "+idProekt.ToString()+" отсутствует в списке проектов касс ";
					return 228;
				}
				// The first line sets the warehouse from the register listing its project,
				// register 1 winning if both do; later lines must map to the same warehouse.
				// Example: register 1 with warehouse 5 and projects {3}, register 2 with warehouse
				// 7 and projects {4}: a project 3 line sets 5, then a project 4 line fails because
				// 7 differs from 5.
				if(iSkl==0 && bprpr1) iSkl=iSkl1;
				if(iSkl==0 && bprpr2) iSkl=iSkl2;
				if((bprpr1 && iSkl!=iSkl1) || (bprpr2 && iSkl!=iSkl2) ) 
				{
					message=" Ошибка в списках проектов касс ";
					return 228;
				}
			}
			
			// Checked after all lines, so line errors are reported first. With zero lines iSkl is
			// still 0 and the warehouse lookup is made with id 0.
			Partner xSuppl = Partner.GetById(kodPost);
			if(xSuppl==null) 
			{
				message=" Ошибка : поставщик с кодом "+kodPost.ToString()+" отсутствует в базе ";
				return 228;
			}

			Location Sklad = Location.GetById(iSkl);
			if(Sklad==null) 
			{
				message=" Ошибка : склад с кодом "+iSkl.ToString()+" отсутствует в базе ";
				return 228;	
			}

			// Header fields are filled only on the object that will be committed.
			if(NaklVal==false) 
			{
				pur.PartnerId = xSuppl.Id;
				pur.LocationId = Sklad.Id;
				pur.LoggedUserId = BusinessDomain.LoggedUser.Id;
				pur.UserId = BusinessDomain.LoggedUser.Id;
				// A zero timestamp from the terminal means today; otherwise only the date part is
				// kept.
				if(Time==m_datn) pur.Date = BusinessDomain.Today; else pur.Date = Time.Date;
				// One payment of type 1 covering the whole rounded total, marked as paid.
				Payment payment = new Payment(pur, PaymentMode.Paid) { TypeId = 1 };
				payment.Quantity = sumtrans;
				pur.Payments.Add(payment);
				if(VsekBalNULL) pur.AddVAT();
			}
			else 
			{
				retpur.PartnerId = xSuppl.Id;
				retpur.LocationId = Sklad.Id;
				retpur.LoggedUserId = BusinessDomain.LoggedUser.Id;
				retpur.UserId = BusinessDomain.LoggedUser.Id;
				if(Time==m_datn) retpur.Date = BusinessDomain.Today; else retpur.Date = Time.Date;
				Payment payment = new Payment(retpur, PaymentMode.Paid) { TypeId = 1 };
				payment.Quantity = sumtrans;
				retpur.Payments.Add(payment);
				if(VsekBalNULL) retpur.AddVAT();
			}		

			// Any exception from commit is swallowed and reported as 228 with a fixed message.
			if(NaklVal==false) 
			{
				try 
				{
					pur.CommitChanges();
				}
				catch 
				{
					message=" Ошибка записи покупки в базу данных ! ";
					return 228;
				}
			}
			else 
			{
				try 
				{
					retpur.CommitChanges();
				} 
				catch 
				{
					message=" Ошибка записи возврата поставщику в базу данных ! ";
					return 228;
				}
			}
            
			if(NaklVal) message=" возврат поставщику ";
			else        message=" приход ";

			return 18;
		}

		/// <summary>
		/// //Обработка данных от терминала полученных в ходе процедуры инвентаризации
		/// </summary>
		/// <param name="data">данные</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <returns>Возвращает код возврата для терминала</returns>
		public static byte ZapInvent(POSterm postm,byte[] data, ref string  message) 
		{
			int index=0;
			
			UInt32 tim=BitConverter.ToUInt32(data,index);
			DateTime Time=m_datn.AddSeconds(tim);
			index+=4;
			int kodGruppa=BitConverter.ToInt32(data,index);index+=16;
			tim=BitConverter.ToUInt32(data,index);
			DateTime deftime=m_datn.AddSeconds(tim);
			index+=4;

			int idf1=postm.IdFkassa;
			int idnf1=postm.IdnFkassa;
			byte[] SpProekts1 = new byte[0]; 
			byte[] SpProekts2 = new byte[0]; 
			int iSkl1=0;
			int iSkl2=0;
			if(idf1>0) 
			{
				Kassa kas = Kassa.GetById(idf1);
				if(kas!=null) 
				{
					iSkl1=kas.IdSklad;
					SpProekts1 = kas.Proekts;
				}			
			}
			if(idnf1>0) 
			{
				Kassa kas = Kassa.GetById(idnf1);
				if(kas!=null) 
				{
					iSkl2=kas.IdSklad;
					SpProekts2 = kas.Proekts;
				}			
			}
			if(idf1<=0 && idnf1<=0) 
			{
				message=" Ошибка : отсутствуют кассы для данного терминала ";
				return 228;
			}
			
			int iSkl=0;
			
			StockTakingOperation invent = new StockTakingOperation();
			int count1 = BitConverter.ToInt32(data,index);index+=4;
			int count = data[index];index+=1;
			int len2 = BitConverter.ToInt32(data,index);index+=4;
			
			for (int i=0;i<len2;i++) 
			{
				UInt32 ustr1 = BitConverter.ToUInt32(data,index);index+=4;
				int tovar_id = BitConverter.ToInt32(data,index);index+=16;
				int lendescr2 = (int)data[index];index+=1;
				String descr2 = cp866.GetString(data,index,lendescr2);index+=lendescr2;				
				
				UInt32 ucoldokum = BitConverter.ToUInt32(data,index);index+=4;
				UInt32 ucenaPost = BitConverter.ToUInt32(data,index);index+=4;
				UInt32 ucoltovar = BitConverter.ToUInt32(data,index);index+=4;

				// Only the quantity is scaled by the pack count; the price recorded comes from the
				// item's cost below.
				if(ucoldokum>1) ucoltovar=ucoltovar*ucoldokum;

				Item tovar=Item.GetById(tovar_id);
				if(tovar==null) 
				{
					message=" товар с ID "+tovar_id.ToString()+" отсутствует в базе ";
					return 228;
				}
				double coltovar=System.Convert.ToDouble(ucoltovar); //кол-во
				if(tovar.Delim>0) coltovar=coltovar/1000.0; //Если непотульный товар делим на 1000

				long vatgroup = tovar.VatGroupId;
				VATGroup vat = VATGroup.GetById(vatgroup);
				double val_nds=0.0;
				if(vat!=null) val_nds=(double)vat.VatValue/100.0;

				int idProekt = tovar.ProektId;
				Proekt proekt = Proekt.GetById(idProekt);
				if(proekt==null) 
				{
					message=" Ошибка : проект с кодом "+idProekt.ToString()+" отсутствует в базе ";
					return 228;
				}
				bool bprpr1=false;
				int lenp1 = SpProekts1.Length;
				for(int j=0;j<lenp1;j++) if(SpProekts1[j]==(byte)idProekt) bprpr1=true;
				bool bprpr2=false;
				int lenp2 = SpProekts2.Length;
				for(int j=0;j<lenp2;j++) if(SpProekts2[j]==(byte)idProekt) bprpr2=true;
				if(!bprpr1 && !bprpr2)  
				{
					message=" Ошибка : проект с кодом "+idProekt.ToString()+" отсутствует в списке проектов касс ";
					return 228;
				}
				// The warehouse must be fixed before GetAvailability below queries stock in iSkl;
				// the first line sets it.
				if(iSkl==0 && bprpr1) iSkl=iSkl1;
				if(iSkl==0 && bprpr2) iSkl=iSkl2;
				if((bprpr1 && iSkl!=iSkl1) || (bprpr2 && iSkl!=iSkl2) ) 
				{
					message=" Ошибка в списках проектов касс ";
					return 228;
				}

				double cenaPost=tovar.Cost;
				double cenaRozn=tovar.RetailPrice;
				// Expected stock in the chosen warehouse at the moment of processing.
				double balancetemp=Item.GetAvailability(tovar.Id, iSkl);
					
				invent.Details.AddNew();
				invent.Details[i].ItemId = tovar.Id;
				// Quantity is the adjustment: counted 10 against expected 12 records -2, with
				// entered and expected quantities kept alongside.
				invent.Details[i].Quantity = coltovar-balancetemp;
				invent.Details[i].EnteredQuantity = coltovar;
				invent.Details[i].ExpectedQuantity = balancetemp;
				invent.Details[i].PriceIn = cenaPost;
				invent.Details[i].PriceOut = cenaRozn;
				// VAT shares of the gross cost and retail price; old prices equal the new ones, so
				// only quantities change.
				invent.Details[i].VATIn = cenaPost*(val_nds/(1.0+val_nds));
				invent.Details[i].VATOut = cenaRozn*(val_nds/(1.0+val_nds));
				invent.Details[i].OldPriceIn = cenaPost;
				invent.Details[i].OldPriceOut = cenaRozn;
			}
			
			Location Sklad = Location.GetById(iSkl);
			if(Sklad==null) 
			{
				message=" Ошибка : склад с кодом "+iSkl.ToString()+" отсутствует в базе ";
				return 228;	
			}
			invent.LocationId = Sklad.Id;
			invent.LoggedUserId = BusinessDomain.LoggedUser.Id;
			invent.UserId = BusinessDomain.LoggedUser.Id;
			// Same zero-means-today rule as for invoices.
			if(Time==m_datn) invent.Date = BusinessDomain.Today; else invent.Date = Time.Date;
			try 
			{
				invent.CommitChanges();
			}
			catch 
			{
				message=" Ошибка записи покупки в базу данных ! ";
				return 228;
			}
			return 21;
		}

		/// <summary>
		///  //Обработка данных от терминала полученных в ходе процедуры ввода чека
		/// </summary>
		/// <param name="data">данные</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <returns>Возвращает код возврата для терминала</returns>
		public static byte ZapChecks(byte[] data, ref string  message) 
		{
			int index=0;
			// Batch header: a 4-byte value, one byte and the receipt count. The first two are read
			// again before each receipt's lines and before each payment block.
			UInt32 nBonus=BitConverter.ToUInt32(data,index);
			
			index+=4;
			byte timeProd=data[index];
			index+=1;
			int delCount=BitConverter.ToInt32(data,index);
			index+=4;
			
			for (int i=0;i<delCount;i++) 
			{
				// Fixed receipt header: four 32-bit values, receipt number, two timestamps (the
				// second, timereg, dates the documents), return flag and two sums.
				UInt32 ustr1 = BitConverter.ToUInt32(data,index);
				index+=4;
				UInt32 ustr2 = BitConverter.ToUInt32(data,index);
				index+=4;
				UInt32 ustr3 = BitConverter.ToUInt32(data,index);
				index+=4;
				UInt32 ustr4 = BitConverter.ToUInt32(data,index);
				index+=4;
				UInt32 nomCheck = BitConverter.ToUInt32(data,index);
				index+=4;
				UInt32 sectime = BitConverter.ToUInt32(data,index);
				DateTime times = m_datn.AddSeconds(sectime);
				index+=4;
				sectime = BitConverter.ToUInt32(data,index);
				DateTime timereg = m_datn.AddSeconds(sectime);
				index+=4;
				UInt32 vozvrat = BitConverter.ToUInt32(data,index);
				index+=4;
				UInt32 usumma = BitConverter.ToUInt32(data,index);
				double summa = System.Convert.ToDouble(usumma);
				index+=4;
				// usumma now holds the second sum; it is the value later added to the card's
				// purchase total.
				usumma = BitConverter.ToUInt32(data,index);
				double summa1 = System.Convert.ToDouble(usumma);
				index+=4;
				int kodprod = BitConverter.ToInt32(data,index);
				index+=16;
				// Card id; the card's owner becomes the documents' partner.
				int kodKart = BitConverter.ToInt32(data,index);
				index+=16;
				byte prCheck = data[index];
				index+=1;
				UInt32 cId = BitConverter.ToUInt32(data,index); // ключ чека
				index+=4;
				// A 2-byte length followed by that many bytes, skipped entirely.
				UInt16 slen = BitConverter.ToUInt16(data,index);
				index+=2+slen;

				byte nudal=data[index];
				bool deleted=(nudal>0)?true:false;
				index+=1;

				// The register is a single-byte id read from the receipt, and it alone decides the
				// warehouse.
				byte nKassa=data[index];
				Kassa kassa = Kassa.GetById((int)nKassa);
				if(kassa==null) 
				{
					message=" Чек № "+nomCheck.ToString()+" Касса с ID "+nKassa.ToString()+" отсутствует в базе ";
					return 228;
				}
				int iSkl=kassa.IdSklad;
				index+=1;
				// Length-prefixed name, skipped.
				int lenname=data[index];
				index+=1+lenname;

				// Fresh objects per receipt so receipts never share rows.
				Sale sale = new Sale();
				RetSale retsale = new RetSale();
				ComplexProduction production = new ComplexProduction();

				nBonus=BitConverter.ToUInt32(data,index);
				index+=4;
				timeProd=data[index];
				index+=1;
				// Set if any line of this receipt uses a recipe; it decides whether the production
				// document is committed.
				bool brecept=false;
				int kolTov=BitConverter.ToInt32(data,index);
				index+=4;
				for (int j=0;j<kolTov;j++) 
				{
					UInt32 nstr = BitConverter.ToUInt32(data,index);
					index+=4;
					int tovar_id = BitConverter.ToInt32(data,index);
					index+=16;
					UInt32 ucoltovar = BitConverter.ToUInt32(data,index);
					double coltovar = System.Convert.ToDouble(ucoltovar);
					index+=4;
					// Whether the quantity is in thousandths comes from this byte on the line, not
					// from the item's Delim as in the invoice path.
					byte delim = data[index];
					bool bdelim = (delim>0)?true:false;
					if(bdelim) coltovar=coltovar/1000.0;
					index+=1;
					UInt32 ucena = BitConverter.ToUInt32(data,index);
					double cena = System.Convert.ToDouble(ucena)/100.0;
					index+=4;
					int lenstr1 = data[index];
					index+=1+lenstr1;
					// Discount percent in hundredths: 1000 means 10.00%.
					UInt32 uskid = BitConverter.ToUInt32(data,index);
					double skid = System.Convert.ToDouble(uskid)/100.0;
					index+=4;
					UInt32 usumtov = BitConverter.ToUInt32(data,index);
					double sumtov = System.Convert.ToDouble(usumtov)/100.0;
					index+=4;
					UInt32 usumskid = BitConverter.ToUInt32(data,index);
					double sumskid = System.Convert.ToDouble(usumskid)/100.0;
					index+=4;
					int lenstr2 = data[index];
					index+=1+lenstr2;
					UInt32 ucoldokum = BitConverter.ToUInt32(data,index);
					index+=4;
					// Applied to every line in floating point: a pack count of 1 leaves both
					// values unchanged, while 6 turns quantity 2 at 30.00 into 12 at 5.00.
					coltovar=coltovar*ucoldokum;
					cena=cena/ucoldokum;
					// Two trailing fields end each line: a 4-byte value and a 16-byte field.
					UInt32 ustr5 = BitConverter.ToUInt32(data,index);
					index+=4;
					UInt32 ustr6 = BitConverter.ToUInt32(data,index);
					index+=16;

					Item tovar=Item.GetById(tovar_id);
					if(tovar==null) 
					{
						message=" Чек № "+nomCheck.ToString()+" товар с ID "+tovar_id.ToString()+" отсутствует в базе ";
						return 228;
					}

					ComplexRecipe recept = new ComplexRecipe();
					// A product with recipes must have one whose product list has exactly one
					// entry; the first such recipe is used. Items without recipes skip this check.
					ComplexRecipe[] recepts = ComplexRecipe.GetAllByProductId(tovar_id);
					if(recepts.Length!=0) 
					{
						bool bnaid=false;
						foreach(ComplexRecipe rec in recepts) 
						{
							if(rec.DetailsProd.Count==1) 
							{
								recept=rec;
								bnaid=true;
								brecept=true;
								break;
							}
						}
						if(!bnaid) 
						{
							message=" Чек № "+nomCheck.ToString()+" отсутствует рецепт для продукта "+tovar.Name;
							return 228;
						}
					}

					long vatgroup = tovar.VatGroupId;
					VATGroup vat = VATGroup.GetById(vatgroup);
					double val_nds=0.0;
					if(vat!=null) val_nds=(double)vat.VatValue/100.0;
					// Discounted unit price: 50.00 with 10% gives 45.00.
					double cenaSkid=cena*(1.0-skid/100.0);
					if(vozvrat==0) 
					{
						sale.Details.AddNew();
						sale.Details[j].ItemId = tovar.Id;
						sale.Details[j].Quantity = coltovar;
						sale.Details[j].PriceOut = cenaSkid;
						sale.Details[j].Discount = skid;
						sale.Details[j].VATOut = cenaSkid*(val_nds/(1.0+val_nds));
						if(recepts.Length>0) 
						{
							// Scale factor from the recipe's output to the sold quantity. Example:
							// a recipe yielding 2 units from 0.5 of a material, selling 3 gives
							// koef 1.5 and 0.75 of the material.
							double koef=coltovar/recept.DetailsProd[0].Quantity;
							double summat=0.0;
							ComplexProductionDetail detail;
							foreach(ComplexRecipeDetail mat in recept.DetailsMat) 
							{
								detail = new ComplexProductionDetail();
								detail.ItemId = mat.ItemId;
								Item tovmat = Item.GetById(mat.ItemId);
								if(tovmat==null) 
								{
									message=" Чек № "+nomCheck.ToString()+" товар с ID "+mat.ItemId.ToString()+" отсутствует в базе ";
									return 228;
								}
								detail.ItemGroupId = mat.ItemGroupId;
								detail.ItemName = mat.ItemName;
								detail.Quantity = koef*mat.Quantity;
								// Material cost is the item's Cost; SetUsePriceIn marks the rows
								// to be valued by it, and summat sums their totals.
								detail.PriceIn = tovmat.Cost;
								detail.PriceOut = mat.PriceOut;
								detail.SetUsePriceIn(true);
								detail.SourceRecipe = recept;
								production.DetailsMat.Add(detail);
								summat+=detail.Total;
							}
							detail = new ComplexProductionDetail();
							detail.ItemId = tovar.Id;
							detail.ItemGroupId = tovar.GroupId;
							detail.ItemName = tovar.Name;
							detail.Quantity = coltovar;
							// The product's cost is the material total per produced unit:
							// materials worth 30.00 for 3 units give 10.00.
							detail.PriceIn = summat/coltovar;
							detail.PriceOut = cena;
							detail.SetUsePriceIn(true);
							production.DetailsProd.Add(detail);
						}
					}
					else 
					{
						// Returns carry no production; recipes are only looked up and checked for
						// them.
						retsale.Details.AddNew();
						retsale.Details[j].ItemId = tovar.Id;
						retsale.Details[j].Quantity = coltovar;
						retsale.Details[j].PriceOut = cenaSkid;
						retsale.Details[j].Discount = skid;
						retsale.Details[j].VATOut = cenaSkid*(val_nds/(1.0+val_nds));
					}
				}

				Partner client;
				InfKart infkart = InfKart.GetById(kodKart);
				// Without a known card the default partner is used; both failure messages quote
				// the card id.
				if(infkart==null) 
				{
					client = Partner.GetById(Partner.GetDefaultId());
					if(client==null) 
					{
						message=" Ошибка : клиент с кодом "+kodKart.ToString()+" отсутствует в базе ";
						return 228;
					}
				}
				else 
				{
					client = Partner.GetById(infkart.IdVlad);
					if(client==null) 
					{
						message=" Ошибка : клиент с кодом "+kodKart.ToString()+" отсутствует в базе ";
						return 228;
					}
				}

				Location Sklad = Location.GetById(iSkl);
				if(Sklad==null) 
				{
					message=" Ошибка : склад с кодом "+iSkl.ToString()+" отсутствует в базе ";
					return 228;
				}

				if(vozvrat==0) 
				{
					sale.PartnerId = client.Id;
					sale.LocationId = Sklad.Id;
					sale.LoggedUserId = BusinessDomain.LoggedUser.Id;
					sale.UserId = BusinessDomain.LoggedUser.Id;
					// timereg equal to the epoch means today, as in the other parsers.
					if(timereg==m_datn) sale.Date = BusinessDomain.Today; else sale.Date = timereg.Date;
					if(brecept) 
					{
						production.PartnerId = client.Id;
						production.LocationId = Sklad.Id;
						production.LoggedUserId = BusinessDomain.LoggedUser.Id;
						production.UserId = BusinessDomain.LoggedUser.Id;
						if(timereg==m_datn) production.Date = BusinessDomain.Today; else production.Date = timereg.Date;
					}
				}
				else 
				{
					retsale.PartnerId = client.Id;
					retsale.LocationId = Sklad.Id;
					retsale.LoggedUserId = BusinessDomain.LoggedUser.Id;
					retsale.UserId = BusinessDomain.LoggedUser.Id;
					if(timereg==m_datn) retsale.Date = BusinessDomain.Today; else retsale.Date = timereg.Date;
				}

				BindList<Payment> finalPayments = new BindList<Payment>();
				BindList<Payment> advancePayments = new BindList<Payment>();
				// Payment block: the same two leading values, then the number of payments.
				nBonus=BitConverter.ToUInt32(data,index);
				index+=4;
				timeProd=data[index];
				index+=1;
				UInt32 kolOpl=BitConverter.ToUInt32(data,index);
				index+=4;
				double sumOpl=0.0;
				Payment payment;
				for (UInt32 n=0;n<kolOpl;n++) 
				{
					// Each payment: line number, 16-byte payment type id, amount in hundredths.
					UInt32 nstrOpl = BitConverter.ToUInt32(data,index);
					index+=4;
					int idOpl = BitConverter.ToInt32(data,index);
					index+=16;
					UInt32 usumOpl = BitConverter.ToUInt32(data,index);
					double sOpl = System.Convert.ToDouble(usumOpl)/100.0;
					index+=4;
					// Every terminal payment becomes an advance payment of its own type; their sum
					// forms one final payment with TypeId -1.
					if(vozvrat==0) payment = new Payment(sale, PaymentMode.Paid) { TypeId = idOpl }; else payment = new Payment(retsale, PaymentMode.Paid) { TypeId = idOpl };
					payment.Quantity = sOpl;
					advancePayments.Add(payment);
					sumOpl+=sOpl;
				}
				if(vozvrat==0) payment = new Payment(sale, PaymentMode.Paid) { TypeId = -1 }; else payment = new Payment(retsale, PaymentMode.Paid) { TypeId = -1 };
				payment.Quantity = sumOpl;
				finalPayments.Add(payment);

				try 
				{
					if(vozvrat==0) 
					{
						// Production is committed first, ahead of the sale finalization, inside
						// the same try block.
						if(brecept) production.CommitChanges();
						FinalizeAction action = FinalizeAction.CommitDocument | FinalizeAction.CollectSaleData;
						// A cloned sale is passed as the kitchen order, printed without prices.
						Sale kitchenSale = (Sale)sale.Clone();
						FinalizeOperationOptions options = new FinalizeOperationOptions 
						{
							Sale = sale,
							Action = action,
							KitchenSale = kitchenSale,
							KitchenTitle = Translator.GetString("KITCHEN ORDER"),
							KitchenShowPrice = false,
							FinalPayments = finalPayments
						};
						options.EditedAdvancePayments.AddRange(advancePayments);
						BusinessDomain.DeviceManager.FinalizeOperation(options);
						message=" продажа ";
						if(infkart!=null) 
						{
							// Adds the raw second sum, not divided by 100, to the card's running
							// total that TablInfKart later sends.
							infkart.SumPokup += (int)usumma;
							infkart.CommitUpdate();
						}
					}
					else 
					{
						FinalizeAction action = FinalizeAction.CommitDocument | FinalizeAction.CollectSaleData;
						RetSale kitchenRetSale = (RetSale)retsale.Clone();
						FinalizeOperationRetOptions options = new FinalizeOperationRetOptions 
						{
							RetSale = retsale,
							Action = action,
							KitchenRetSale = kitchenRetSale,
							KitchenTitle = Translator.GetString("KITCHEN ORDER"),
							KitchenShowPrice = false,
							FinalPayments = finalPayments
						};
						options.EditedAdvancePayments.AddRange(advancePayments);
						BusinessDomain.DeviceManager.FinalizeOperation(options);
						message=" возврат ";
					}
				}
				catch (Exception ex) 
				{
					message=" Ошибка доступа к базе : "+Translator.GetString(ex.Message);
					return 226;
				}
			}
			return 5;
		}
		/// <summary>
		/// //Формирование таблицы групп товаров
		/// </summary>
		/// <param name="nomrev">Ревизия требующая обновления</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns>стстус команды</returns>
		public static byte GroupTov(UInt32 nomrev, ref string message, out byte[] buff) 
		{
			List<byte> sdata = new List<byte>();
		
			List<ItemsGroup> list = new List<ItemsGroup>(BusinessDomain.DataAccessProvider.GetAllGoodsGroups<ItemsGroup>());
			// Placeholder overwritten below: status at byte 3, frame length 4..7, table length
			// 8..11, table id 12, revision 13..16, record count 17..20. Bytes 0..2 stay zero.
			byte[] sbuf = new byte[21];
			sdata.AddRange(sbuf);
			UInt32 sprlen = 0;
			UInt32 len = 0;
			int len1=list.Count;
			int idmax=0;
			for(int i=0;i<len1;i++) 
			{
				int id=(int)list[i].Id;
				int idnomrev=list[i].Nomrev;
				// The largest group revision becomes the table revision the terminal stores in its
				// TabReviz.
				if(idnomrev>idmax) idmax=idnomrev;
				byte[] buff1 = BitConverter.GetBytes(id);
				String code=list[i].Code;
				byte[] buff2=cp866.GetBytes(code);
				// One-byte lengths: a code or name must encode to at most 255 bytes.
				byte len2=(byte)buff2.Length;
				
				String name=list[i].Name;
				byte[] buff3 = Get866bytes(name);
				byte len3= (byte)buff3.Length;

				// Parent group id, 0 when there is no parent code or the code resolves to no
				// group.
				int ract=0;
				String parentCode = list[i].ParentCode;
				if(parentCode!=string.Empty) 
				{
					ItemsGroup gp = ItemsGroup.GetByCode(parentCode);
					if (gp!=null) ract=(int)gp.Id;
				}
				byte[] buff4 = BitConverter.GetBytes(ract);

		
				// Body size: id, 12 pad bytes, code length and code, name length and name, parent
				// id, 12 pad bytes; it must match the appends below exactly.
				len=(UInt32)(buff1.Length+12+1+buff2.Length+1+buff3.Length+buff4.Length+12);
				sdata.AddRange(BitConverter.GetBytes(len));
				sdata.AddRange(buff1);
				sdata.AddRange(new byte[12]);
				sdata.Add(len2);
				sdata.AddRange(buff2);
				sdata.Add(len3);
				sdata.AddRange(buff3);
				sdata.AddRange(buff4);
				sdata.AddRange(new byte[12]);
				// Each record adds its body plus its own 4-byte length prefix.
				sprlen+=len+4;			
			}
			// Table length covers the table id, revision and count (9 bytes) plus the records,
			// i.e. everything from byte 12 on.
			sprlen+=9;
			
			sbuf=BitConverter.GetBytes(sprlen);
			sdata[8]=sbuf[0];
			sdata[9]=sbuf[1];
			sdata[10]=sbuf[2];
			sdata[11]=sbuf[3];
			
			sdata[12]=1;

			sbuf=BitConverter.GetBytes(idmax);
			sdata[13]=sbuf[0];
			sdata[14]=sbuf[1];
			sdata[15]=sbuf[2];
			sdata[16]=sbuf[3];

			sbuf=BitConverter.GetBytes(len1);
			sdata[17]=sbuf[0];
			sdata[18]=sbuf[1];
			sdata[19]=sbuf[2];
			sdata[20]=sbuf[3];

			// The frame length also includes the table length field, so it spans from byte 8 to
			// just before the two trailing zero bytes and always equals the buffer length minus
			// 10.
			sprlen+=4;

			sbuf=BitConverter.GetBytes(sprlen);
			// Status byte, written at byte 3 and also returned.
			byte a1=1;
			sdata[3]=a1;
			sdata[4]=sbuf[0];
			sdata[5]=sbuf[1];
			sdata[6]=sbuf[2];
			sdata[7]=sbuf[3];

			// Two trailing zero bytes end every frame; neither length counts them.
			sdata.Add(0x00);
			sdata.Add(0x00);

			buff=sdata.ToArray();	

			return a1;
		}
		/// <summary>
		/// Формирование таблицы товаров
		/// </summary>
		/// <param name="nomrev">Ревизия требующая обновления</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns>статус команды</returns>
		public static byte TablTov(UInt32 nomrev, string SpProekts,ref string message, out byte[] buff) 
		{
			List<byte> sdata = new List<byte>();
            DataQueryResult dataResult = 
			BusinessDomain.DataAccessProvider.IdGoods(new DataQuery(),nomrev,SpProekts);

			byte[] sbuf = new byte[21];
			sdata.AddRange(sbuf);
			UInt32 sprlen = 0;
			UInt32 len = 0;
			int len1=dataResult.Result.Count;
			int idmax=0;
			int ik=0;
			for(int i=0;i<len1;i++) 
			{
				int id=(int)dataResult.Result[i][0];
				int idnomrev=(int)dataResult.Result[i][1];
				if(idnomrev>idmax) idmax=idnomrev;

				Item goods = Item.GetById(id);
				byte[] buff1 = BitConverter.GetBytes(id);
				uint icode=0;
				// A non-numeric code leaves icode at 0.
				UInt32.TryParse(goods.Code,out icode);
				byte[] buff1a = BitConverter.GetBytes(icode);
				String name=goods.Name;
				byte[] buff3 = Get866bytes(name);
				byte len3= (byte)buff3.Length;

				String name2=goods.Name2;
				byte[] buff3a = Get866bytes(name2);
				byte len31= (byte)buff3a.Length;

				// CodVes and Delim are sent as stored; Delim is the flag that makes quantities
				// arrive in thousandths in ZapPrihod and ZapInvent.
				UInt32 ushler = (UInt32)goods.CodVes;
				byte[] buff4 = BitConverter.GetBytes(ushler);
				byte del = goods.Delim;

				int ract=(int)goods.GroupId;
				byte[] buff5 = BitConverter.GetBytes(ract);

				String description=goods.Description;
				byte[] buff2=Get866bytes(description);
				byte len2=(byte)buff2.Length;
				byte przam=0;
				byte prfact=1;
				
				long vatgroup = goods.VatGroupId;
				VATGroup vat = VATGroup.GetById(vatgroup);
				// Six-character VAT text: the whole percent times 100 followed by "00", padded
				// with a leading zero when under 10. 20 gives "200000", 5 gives "050000", no group
				// or 0% gives "000000". The int cast drops any fractional part of the VAT value.
				String vatText="000000";
				if(vat!=null) 
				{
					int vatvalue = (int)vat.VatValue;
					if(vatvalue!=0) 
					{
						vatText = vatvalue<10?"0"+(vatvalue*100).ToString()+"00":(vatvalue*100).ToString()+"00";
					}
				}
				
				byte[] buff6 = cp866.GetBytes(vatText);
				byte len33= (byte)buff6.Length; 
				
				String str4="000000";
				byte[] buff7 = cp866.GetBytes(str4);
				byte len34= (byte)buff7.Length; 
				
				byte prtov = 0; //признак удаленного товара
				if(goods.Deleted==true) prtov=1; 
				// Fixed zero fields sent in every record: 16 bytes, two 16-bit values and flag
				// bytes.
				byte[] buff8 = new byte[16];//16
				byte alco = 0;
				UInt16 cena=0;
				UInt16 zas=0;
				byte[] buff9 = BitConverter.GetBytes(cena);
				byte[] buff10 = BitConverter.GetBytes(zas);
				// Department byte: the item's project id cut to one byte.
				byte cod_otd=(byte)goods.ProektId;

				String mUnit=goods.MUnit;
				byte[] buff11=Get866bytes(mUnit);
				byte len35=(byte)(buff11.Length);
				UInt32 skol=1;
				byte[] buff12 = BitConverter.GetBytes(skol);
				byte sbit=0;

				// The skip comes after all encoding, so skipped items are still looked up; only
				// their records are omitted.
				if(goods.Deleted==true && nomrev==0) 
				{
					continue;
				}
				{
					// Sum of every field appended below, in the same order; a new field must be
					// counted here as well.
					len=(UInt32)(buff1.Length+12+buff1a.Length+1+buff3.Length+1+buff3a.Length+
					             buff4.Length+1+buff5.Length+12+
					             1+buff2.Length+1+1+
					             1+buff6.Length+1+buff7.Length+
					             1+1+1+buff8.Length+1+
					             buff9.Length+buff10.Length+1+
					             1+buff11.Length+buff12.Length);
					sdata.AddRange(BitConverter.GetBytes(len));
					sdata.AddRange(buff1);
					sdata.AddRange(new byte[12]);
					sdata.AddRange(buff1a);
					sdata.Add(len3);
					sdata.AddRange(buff3);
					sdata.Add(len31);
					sdata.AddRange(buff3a);
					sdata.AddRange(buff4);
					sdata.Add(del);
					sdata.AddRange(buff5);
					sdata.AddRange(new byte[12]);
					sdata.Add(len2);
					sdata.AddRange(buff2);
					sdata.Add(przam);
					sdata.Add(prfact);
					sdata.Add(len33);
					sdata.AddRange(buff6);
					sdata.Add(len34);
					sdata.AddRange(buff7);
					sdata.Add(prtov);
					sdata.Add(alco);
					sdata.Add(sbit);
					sdata.AddRange(buff8);
					sdata.Add(sbit);
					sdata.AddRange(buff9);
					sdata.AddRange(buff10);
					sdata.Add(cod_otd);
					sdata.Add(len35);
					sdata.AddRange(buff11);
					sdata.AddRange(buff12);
					sprlen+=len+4;
					ik++;
				}
			}

			sprlen+=9;
			sbuf=BitConverter.GetBytes(sprlen);
			sdata[8]=sbuf[0];
			sdata[9]=sbuf[1];
			sdata[10]=sbuf[2];
			sdata[11]=sbuf[3];
			sdata[12]=2;

			sbuf=BitConverter.GetBytes(idmax);
			sdata[13]=sbuf[0];
			sdata[14]=sbuf[1];
			sdata[15]=sbuf[2];
			sdata[16]=sbuf[3];

			sbuf=BitConverter.GetBytes(ik);
			sdata[17]=sbuf[0];
			sdata[18]=sbuf[1];
			sdata[19]=sbuf[2];
			sdata[20]=sbuf[3];

			sprlen+=4;

			sbuf=BitConverter.GetBytes(sprlen);
			byte a1=1;
			sdata[3]=a1;
			sdata[4]=sbuf[0];
			sdata[5]=sbuf[1];
			sdata[6]=sbuf[2];
			sdata[7]=sbuf[3];

			sdata.Add(0x00);
			sdata.Add(0x00);

			buff=sdata.ToArray();	

			return a1;
		}
		/// <summary>
		/// Формирование и запись в терминал кеша цен таблицы цен
		/// </summary>
		/// <param name="postm">Данные о терминале для которого запрощена процедура</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns>статус команды</returns>
		public static byte TablCen(POSterm postm, string SpProekts,ref string message, out byte[] buff, bool prnz)
		{
			byte index=20;
			int st=(index-1)*4;
			UInt32 nominCen=BitConverter.ToUInt32(postm.TabReviz,st);
			// The queries use these copies; the originals stay available for the header fallback.
			UInt32 nominCen1=nominCen;
			if(prnz) nominCen1=0;

			index=80;
			st=(index-1)*4;
			UInt32 nominNewCen=BitConverter.ToUInt32(postm.TabReviz,st);
			UInt32 nominNewCen1=nominNewCen;
			if(prnz) nominNewCen1=0;

			List<byte> sdata = new List<byte>();

			DataQueryResult dataResult = BusinessDomain.DataAccessProvider.IdGoods(new DataQuery(),nominCen1, SpProekts);
			
			// Rows of both queries are read the same way, as an item id and a revision; CenaGoods
			// is looked up with that item id.
			DataQueryResult dataResult1 = BusinessDomain.DataAccessProvider.IdCenaGoods(new DataQuery(),nominNewCen1, SpProekts); 
			
			byte[] sbuf = new byte[21];
			sdata.AddRange(sbuf);
			UInt32 sprlen = 0;
			UInt32 len = 0;
			int len1=dataResult.Result.Count;
			int len2=dataResult1.Result.Count;
			int idmax=0;
			int idmax1=0;
			UInt32 timecena=0;
			int ik=0;
			for(int i=0;i<len1;i++) 
			{
				int id=(int)dataResult.Result[i][0];
				int idnomrev=(int)dataResult.Result[i][1];
				if(idnomrev>idmax) idmax=idnomrev;
				
				Item goods = Item.GetById(id);
				// Deleted goods are left out of the current-price list in every mode, unlike
				// TablTov.
				if(goods.Deleted==true) continue;
				byte[] buff1 = BitConverter.GetBytes(id);
				double cena=goods.RetailPrice;
				// Convert.ToUInt32 rounds to the nearest integer rather than truncating: 12.50
				// gives 1250.
				UInt32 icena = System.Convert.ToUInt32(cena*100);//копейки
				byte[] buff2 = BitConverter.GetBytes(icena);
				byte[] buff3 = BitConverter.GetBytes(timecena);
				len=(UInt32)(buff1.Length+12+buff2.Length+buff3.Length);
				sdata.AddRange(BitConverter.GetBytes(len));
				sdata.AddRange(buff1);
				sdata.AddRange(new byte[12]);
				sdata.AddRange(buff2);
				sdata.AddRange(buff3);
				sprlen+=len+4;
				ik++;
			}

			for(int il=0;il<len2;il++) 
			{
				int idn=(int)dataResult1.Result[il][0];
				int idnomrev1=(int)dataResult1.Result[il][1];
				if(idnomrev1>idmax1) idmax1=idnomrev1;
				
				Item goods = Item.GetById(idn);
				if(goods.Deleted==true) continue;
				
				CenaGoods cena1=CenaGoods.GetById(idn);

				// With prnz, planned prices already marked as passed on (Peredal nonzero) are not
				// resent.
				if(prnz && cena1.Peredal!=0) continue;
				byte[] buff1 = BitConverter.GetBytes(idn);
				double cena=cena1.RegularPrice;
				UInt32 icena = System.Convert.ToUInt32(cena*100);//копейки
				byte[] buff2 = BitConverter.GetBytes(icena);
				DateTime date=cena1.PlanDate;
				// Plan date as seconds from the local epoch: a date one day after it gives 86400.
				TimeSpan span = date-m_datn;
				Double  time=span.TotalSeconds;
				UInt32 time1 = System.Convert.ToUInt32(time);
				byte[] buff3 = BitConverter.GetBytes(time1);
				len=(UInt32)(buff1.Length+12+buff2.Length+buff3.Length);
				sdata.AddRange(BitConverter.GetBytes(len));
				sdata.AddRange(buff1);
				sdata.AddRange(new byte[12]);
				sdata.AddRange(buff2);
				sdata.AddRange(buff3);
				sprlen+=len+4;
				ik++;
			}
			
			// The header revision comes from current prices only; if no row came back, the
			// terminal's own slot 20 value is echoed.
			if(idmax==0) idmax=(int)nominCen;

			sprlen += 9;

			sbuf=BitConverter.GetBytes(sprlen);

			sdata[8]=sbuf[0];
			sdata[9]=sbuf[1];
			sdata[10]=sbuf[2];
			sdata[11]=sbuf[3];

			sdata[12]=20;

			sbuf=BitConverter.GetBytes(idmax);
			sdata[13]=sbuf[0];
			sdata[14]=sbuf[1];
			sdata[15]=sbuf[2];
			sdata[16]=sbuf[3];
			sbuf=BitConverter.GetBytes(ik);
			sdata[17]=sbuf[0];
			sdata[18]=sbuf[1];
			sdata[19]=sbuf[2];
			sdata[20]=sbuf[3];


			sprlen += 4;

			sbuf=BitConverter.GetBytes(sprlen);

			byte a1=1;
			sdata[3]=a1;
			sdata[4]=sbuf[0];
			sdata[5]=sbuf[1];
			sdata[6]=sbuf[2];
			sdata[7]=sbuf[3];

			sdata.Add(0x00);
			sdata.Add(0x00);
			
			buff=sdata.ToArray();	
			
			// Slot 80 is advanced only when planned prices were returned; a later SpisIzTable then
			// compares the price revision against this value.
			if(idmax1>0) 
			{
				index=80;			
				st=(index-1)*4; 
				int nrev=idmax1;
				BitConverter.GetBytes(nrev).CopyTo(postm.TabReviz ,st); 
				postm.CommitChanges();
			}
			return a1;
		}
		/// <summary>
		/// Формирование таблицы правил пересчета количестива из одних единиц в другие для отдельных товаров
		/// </summary>
		/// <param name="nomrev">Ревизия требующая обновления</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns>статус команды</returns>
		public static byte TablEdizm(UInt32 nomrev, string SpProekts, ref string message, out byte[] buff)
		{
			List<byte> sdata = new List<byte>();

			DataQueryResult dataResult = 
			BusinessDomain.DataAccessProvider.IdGoods(new DataQuery(),nomrev,SpProekts);
			
			byte[] sbuf = new byte[21];
			sdata.AddRange(sbuf);
			UInt32 sprlen = 0;
			UInt32 len = 0;
			int len1=dataResult.Result.Count;
			int idmax=0;
			int k=0;
			for(int i=0;i<len1;i++) 
			{
				int id=(int)dataResult.Result[i][0];
				int idnomrev=(int)dataResult.Result[i][1];
				if(idnomrev>idmax) idmax=idnomrev;

				Item goods = Item.GetById(id);
				byte[] buff1 = BitConverter.GetBytes(id);

				List<string> bars = new List<string>();

				String str1=goods.MUnit;
				byte[] buff3 = Get866bytes(str1);
				byte len3= (byte)buff3.Length;

				// ec1 is the ratio to the base unit, ec2 the unit number (1, 2 or 3).
				int ec1=1;
				int ec2=1;
				byte[] buff4 = BitConverter.GetBytes(ec1);
				byte[] buff4a = BitConverter.GetBytes(ec2);
				byte zex=0;
				// Skipped after the row's revision has entered idmax, so deleted goods still raise
				// the table revision.
				if(goods.Deleted==true) continue; 
				if(goods.BarCode!=string.Empty) 
				{
					// Empty entries, as in "111,,222", are dropped.
					string[] strs = goods.BarCode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					foreach(String barc in strs)  
					{
						str1=barc;
						bars.Add(str1);
					}
					foreach(String barcs in bars)  
					{
						str1=barcs;
						k++;
						byte[] buff2=cp866.GetBytes(str1);
						byte len2=(byte)buff2.Length;
						// Record body: id, 12 pad bytes, barcode length and barcode, unit length
						// and unit, ratio, unit number, one zero byte.
						len=(UInt32)(buff1.Length+12+1+buff2.Length+1+buff3.Length+buff4.Length+buff4a.Length+1);
						sdata.AddRange(BitConverter.GetBytes(len));
						sdata.AddRange(buff1);
						sdata.AddRange(new byte[12]);
						sdata.Add(len2);
						sdata.AddRange(buff2);
						sdata.Add(len3);
						sdata.AddRange(buff3);
						sdata.AddRange(buff4);
						sdata.AddRange(buff4a);
						sdata.Add(zex);
						sprlen+=len+4;
					}
				}
				else 
				{
					k++;
					byte len2=0;
					len=(UInt32)(buff1.Length+12+1+1+buff3.Length+buff4.Length+buff4a.Length+1);
					sdata.AddRange(BitConverter.GetBytes(len));
					sdata.AddRange(buff1);
					sdata.AddRange(new byte[12]);
					sdata.Add(len2);
					sdata.Add(len3);
					sdata.AddRange(buff3);
					sdata.AddRange(buff4);
					sdata.AddRange(buff4a);
					sdata.Add(zex);
					sprlen+=len+4;
				}
				bars = new List<string>();
				str1=goods.MUnit2;
				buff3 = Get866bytes(str1);
				len3= (byte)buff3.Length;

				// Convert.ToInt32 rounds the ratio to the nearest whole number.
				ec1=System.Convert.ToInt32(goods.MUnitRatio);
				ec2=2;
				buff4 = BitConverter.GetBytes(ec1);
				buff4a = BitConverter.GetBytes(ec2);
				zex=0;
				if(str1!=string.Empty) 
				{
					if(goods.BarCode2!=string.Empty) 
					{
						string[] strs = goods.BarCode2.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						foreach(String barc in strs) 
						{
							str1=barc;
							bars.Add(str1);
						}
						foreach(String barcs in bars)  
						{
							str1=barcs;
							byte[] buff2=cp866.GetBytes(str1);
							byte len2=(byte)buff2.Length;
							len=(UInt32)(buff1.Length+12+1+buff2.Length+1+buff3.Length+buff4.Length+buff4a.Length+1);
							sdata.AddRange(BitConverter.GetBytes(len));
							sdata.AddRange(buff1);
							sdata.AddRange(new byte[12]);
							sdata.Add(len2);
							sdata.AddRange(buff2);
							sdata.Add(len3);
							sdata.AddRange(buff3);
							sdata.AddRange(buff4);
							sdata.AddRange(buff4a);
							sdata.Add(zex);
							sprlen+=len+4;
							k++;
						}
					}
					else 
					{
						k++;
						byte len2=0;
						len=(UInt32)(buff1.Length+12+1+1+buff3.Length+buff4.Length+buff4a.Length+1);
						sdata.AddRange(BitConverter.GetBytes(len));						
						sdata.AddRange(buff1);
						sdata.AddRange(new byte[12]);
						sdata.Add(len2);
						sdata.Add(len3);
						sdata.AddRange(buff3);
						sdata.AddRange(buff4);
						sdata.AddRange(buff4a);
						sdata.Add(zex);
						sprlen+=len+4;
					}
				}
				bars = new List<string>();
				str1=goods.MUnit3;
				buff3 = cp866.GetBytes(str1);
				len3= (byte)buff3.Length;

				ec1=System.Convert.ToInt32(goods.MUnitRatio2);
				ec2=3;
				buff4 = BitConverter.GetBytes(ec1);
				buff4a = BitConverter.GetBytes(ec2);
				zex=0;
				
				if(str1!=string.Empty) 
				{
					if(goods.BarCode3!=string.Empty) 
					{
						string[] strs = goods.BarCode3.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						foreach(String barc in strs)  
						{
							str1=barc;
							bars.Add(str1);
						}
						foreach(String barcs in bars)  
						{
							str1=barcs;
							k++;
							byte[] buff2=cp866.GetBytes(str1);
							byte len2=(byte)buff2.Length;
							len=(UInt16)(buff1.Length+12+1+buff2.Length+1+buff3.Length+buff4.Length+buff4a.Length+1);
							sdata.AddRange(BitConverter.GetBytes(len));
							sdata.AddRange(buff1);
							sdata.AddRange(new byte[12]);
							sdata.Add(len2);
							sdata.AddRange(buff2);
							sdata.Add(len3);
							sdata.AddRange(buff3);
							sdata.AddRange(buff4);
							sdata.AddRange(buff4a);
							sdata.Add(zex);
							sprlen+=len+4;
						}
					}
					else 
					{
						k++;
						byte len2=0;
						len=(UInt16)(buff1.Length+12+1+1+buff3.Length+buff4.Length+buff4a.Length+1);
						sdata.AddRange(BitConverter.GetBytes(len));
						sdata.AddRange(buff1);
						sdata.AddRange(new byte[12]);
						sdata.Add(len2);
						sdata.Add(len3);
						sdata.AddRange(buff3);
						sdata.AddRange(buff4);
						sdata.AddRange(buff4a);
						sdata.Add(zex);
						sprlen+=len+4;
					}
				}
			}
			sprlen+=9;
			
			sbuf=BitConverter.GetBytes(sprlen);
			sdata[8]=sbuf[0];
			sdata[9]=sbuf[1];
			sdata[10]=sbuf[2];
			sdata[11]=sbuf[3];
			sdata[12]=21;

			sbuf=BitConverter.GetBytes(idmax);
			sdata[13]=sbuf[0];
			sdata[14]=sbuf[1];
			sdata[15]=sbuf[2];
			sdata[16]=sbuf[3];

			sbuf=BitConverter.GetBytes(k);
			sdata[17]=sbuf[0];
			sdata[18]=sbuf[1];
			sdata[19]=sbuf[2];
			sdata[20]=sbuf[3];

			sprlen+=4;
			
			sbuf=BitConverter.GetBytes(sprlen);
			byte a1=1;
			sdata[3]=a1;
			sdata[4]=sbuf[0];
			sdata[5]=sbuf[1];
			sdata[6]=sbuf[2];
			sdata[7]=sbuf[3];
			
			sdata.Add(0x00);
			sdata.Add(0x00);
			
			buff=sdata.ToArray();	
			return a1;
		}
		
		/// <summary>
		/// Обработка данных от терминала полученных в ходе процедуры проверки актуальности цен
		/// </summary>
		/// <param name="data">данные</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns>Возвращает код возврата для терминала</returns>
		public static byte TablCenPost(byte[] data,ref string message, out byte[] buff) 
		{
			UInt32 ust=0;
			List<int> tovarId = new List<int>();
			List<byte> sdata = new List<byte>();
			int index=0;
			// Request header: 16-byte id, return flag, 4-byte time, one byte and the item count.
			int kod1=BitConverter.ToInt32(data,index);index+=16;
			byte naklVal=data[index];
			bool NaklVal=(naklVal>0)?true:false;
			bool VatIncluded=BusinessDomain.AppConfiguration.VATIncluded;
			index+=1;
			UInt32 tim=BitConverter.ToUInt32(data,index);
			index+=4;
			byte kod2=data[index];
			index+=1;
			int kolTov=BitConverter.ToInt32(data,index);
			index+=4;
			for (int i=0;i<kolTov;i++) 
			{
				// Each requested item: 4-byte line number, 16-byte id and a 4-byte quantity; the
				// reply depends only on the id.
				UInt32 ustr1=BitConverter.ToUInt32(data,index);
				index+=4;
				int kod=BitConverter.ToInt32(data,index);
				tovarId.Add(kod);
				index+=16;
				UInt32 ucoltovar = BitConverter.ToUInt32(data,index);
				index+=4;
			}

			byte[] sbuf = new byte[21];
			sdata.AddRange(sbuf);
			UInt32 sprlen=0;
			UInt32 len=0;
			int len1=tovarId.Count;
			for (int i=0;i<len1;i++) 
			{
				Item tovar=Item.GetById(tovarId[i]);
				long vatgroup = tovar.VatGroupId;
				VATGroup vat = VATGroup.GetById(vatgroup);
				double val_nds=0.0;
				if(vat!=null) val_nds=(double)vat.VatValue/100.0;
				double cenaPost=tovar.Cost;
				if(NaklVal) 
				{
					if(!VatIncluded) cenaPost*=(1.0+val_nds);
				}
				else 
				{
					if(VatIncluded) cenaPost/=(1.0+val_nds);
				}
				// The int cast truncates: 833.33 becomes 833.
				int icena=(int)(cenaPost*100);//копейки
				byte[] buff1 = BitConverter.GetBytes(icena);
				// Every record is a 4-byte length, always 4, followed by the 4-byte price.
				len=(UInt32)buff1.Length;
				sdata.AddRange(BitConverter.GetBytes(len));
				sdata.AddRange(buff1);
				sprlen+=len+4;
			}

			sprlen+=9;
			sbuf=BitConverter.GetBytes(sprlen);
			sdata[8]=sbuf[0];
			sdata[9]=sbuf[1];
			sdata[10]=sbuf[2];
			sdata[11]=sbuf[3];
			sdata[12]=38;

			sbuf=BitConverter.GetBytes(ust);
			sdata[13]=sbuf[0];
			sdata[14]=sbuf[1];
			sdata[15]=sbuf[2];
			sdata[16]=sbuf[3];

			sbuf=BitConverter.GetBytes(len1);
			sdata[17]=sbuf[0];
			sdata[18]=sbuf[1];
			sdata[19]=sbuf[2];
			sdata[20]=sbuf[3];

			sprlen+=4;

			sbuf=BitConverter.GetBytes(sprlen);
			byte a1=32;
			sdata[3]=a1;
			sdata[4]=sbuf[0];
			sdata[5]=sbuf[1];
			sdata[6]=sbuf[2];
			sdata[7]=sbuf[3];

			sdata.Add(0x00);
			sdata.Add(0x00);

			buff=sdata.ToArray();
			return a1;
		}
		/// <summary>
		/// Формирование таблицы записей остатков товаров
		/// </summary>
		/// <param name="data">данные</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns>статус команды</returns>
		public static byte TablOstat(byte[] data,int kodfkas, int kodnfkas,ref string message, out byte[] buff)
		{
			UInt32 ust=0;

			List<int> tovarId = new List<int>();
			List<int> skladId = new List<int>();
			List<byte> sdata = new List<byte>();
			int index=0;

			int idSkl=0;
			byte[] SPproekts = new byte[0]; 
			// Project lists are read up to 20 entries or the first zero byte, so a list without a
			// zero must hold at least 20 bytes.
			if(kodfkas>0) 
			{
				Kassa kas = Kassa.GetById(kodfkas);
				idSkl=kas.IdSklad;
				SPproekts=kas.Proekts;
			}
			int idSkl1=0;
			byte[] SPproekts1 = new byte[0]; 
			if(kodnfkas>0) 
			{
				Kassa kas1 = Kassa.GetById(kodnfkas);
				idSkl1=kas1.IdSklad;
				SPproekts1=kas1.Proekts;
			}
			
			// Request header: 4-byte value, one byte and the item count; each item is a 4-byte
			// value followed by a 16-byte id field.
			UInt32 ucoluni = BitConverter.ToUInt32(data,index);
			index+=4;
			byte naklVal=data[index];
			index+=1;
			int len2 = BitConverter.ToInt32(data,index);
			index+=4;
			for (int i=0;i<len2;i++) 
			{
				UInt32 tovar_id = BitConverter.ToUInt32(data,index);
				index+=4;
				int kod=BitConverter.ToInt32(data,index);
				tovarId.Add(kod);
				Item tovars=Item.GetById(kod);
				int idProekt=tovars.ProektId;
				bool bproekt=false;
				if(kodfkas>0) 
				{
					for(int k=0;k<20;k++) 
					{
						if(SPproekts[k]==0) break; 
						if(SPproekts[k]==idProekt) 
						{
							skladId.Add(idSkl);
							bproekt=true;
							break;
						}
					}
				}
				if(kodnfkas>0 && bproekt==false)
				{
					for(int k=0;k<20;k++) 
					{
						if(SPproekts1[k]==0) break; 
						if(SPproekts1[k]==idProekt) 
						{
							skladId.Add(idSkl1);
							bproekt=true;
							break;
						}
					}
				}
				// skladId stays parallel to tovarId: exactly one warehouse is added per item.
				if(bproekt==false) skladId.Add(kodfkas>0?idSkl:idSkl1);
				index+=16;
			}
			
			byte[] sbuf = new byte[21];
			sdata.AddRange(sbuf);
			UInt32 sprlen=0;
			int len1=tovarId.Count;
			int i1=0;
			while(i1<len1) 
			{
				// Available quantity times 1000: 2.5 becomes 2500, and zero or negative stock is
				// sent as 0.
				double fcol = 1000.0*Item.GetAvailability(tovarId[i1],skladId[i1]);
				UInt32 col = 0;
				if(fcol>0.0) 
				{
					col = System.Convert.ToUInt32(fcol);
				}
				byte[] buff1 = BitConverter.GetBytes(col);
				UInt16 buff3 = 0;
				byte[] buff4 = BitConverter.GetBytes(buff3);

				// sprlen holds the per-record body size here, always 6: the quantity and two zero
				// bytes.
				sprlen=(UInt32)(buff1.Length+2);
				sdata.AddRange(BitConverter.GetBytes(sprlen));
				sdata.AddRange(buff1);
				sdata.AddRange(buff4);
				ust+=sprlen+4;
				i1++;
			}

			ust+=9;

			sbuf=BitConverter.GetBytes(ust);
			sdata[8]=sbuf[0];
			sdata[9]=sbuf[1];
			sdata[10]=sbuf[2];
			sdata[11]=sbuf[3];
			sdata[12]=27;

			// The revision field is always 0 for this reply.
			sbuf=BitConverter.GetBytes(0);
			sdata[13]=sbuf[0];
			sdata[14]=sbuf[1];
			sdata[15]=sbuf[2];
			sdata[16]=sbuf[3];

			sbuf=BitConverter.GetBytes(len1);
			sdata[17]=sbuf[0];
			sdata[18]=sbuf[1];
			sdata[19]=sbuf[2];
			sdata[20]=sbuf[3];

			ust+=4;

			sbuf=BitConverter.GetBytes(ust);
			byte a1=14;
			sdata[3]=a1;
			sdata[4]=sbuf[0];
			sdata[5]=sbuf[1];
			sdata[6]=sbuf[2];
			sdata[7]=sbuf[3];
			
			sdata.Add(0x00);
			sdata.Add(0x00);
			
			buff=sdata.ToArray();
			return a1;			
		}
		
		/// <summary>
		/// - таблица дополнительных данных ИНФОКАРТЫ ПОЛУЧАТЕЛЕЙ СКИДКИ - СКИДКИ ДЛЯ ВЛАДЕЛЬЦЕВ ИНФ. КАРТ
		/// </summary>
		/// <param name="nomrev">Ревизия требующая обновления</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns></returns>
		public static byte TablInfKart(UInt32 nomrev,ref string message, out byte[] buff) 
		{
			List<byte> sdata = new List<byte>();
			DataQueryResult dataResult = 
			BusinessDomain.DataAccessProvider.IdInfKart(new DataQuery(),nomrev);

			byte[] sbuf = new byte[21];
			sdata.AddRange(sbuf);
			UInt32 sprlen = 0;
			UInt32 len = 0;
			int len1=dataResult.Result.Count;
			int idmax=0;
			for(int i=0;i<len1;i++) 
			{
				int id=(int)dataResult.Result[i][0];
				int idnomrev=(int)dataResult.Result[i][1];
				if(idnomrev>idmax) idmax=idnomrev;
				InfKart infkart=InfKart.GetById(id);
				byte[] buff1 = BitConverter.GetBytes(id);
				String codKart = infkart.CodKart;
				byte[] buff2=cp866.GetBytes(codKart);
				byte len2=(byte)buff2.Length;
				
				String name=infkart.Name;
				byte[] buff3 = Get866bytes(name);
				byte len3= (byte)buff3.Length;

				int ract=infkart.IdVlad;
				byte[] buff4 = BitConverter.GetBytes(ract);

				String koment = infkart.Koment;
				byte[] buff5=Get866bytes(koment);
				byte len4=(byte)buff5.Length;

				
				byte tck=infkart.Tipk;
				// Discount is sent only for type 0 cards; other types get 0.
				int skid=0;if(tck==0) skid=infkart.Skid;
				byte[] buff6 = BitConverter.GetBytes(skid);

				UInt32 vsekum = (UInt32)infkart.SumPokup;
				byte[] buff7 = BitConverter.GetBytes(vsekum);
				DateTime date=infkart.BegDate;
				TimeSpan span = date-m_datn;
				Double  time=span.TotalSeconds;
				// Dates become signed 32-bit seconds from the local epoch; Convert.ToInt32 rounds
				// fractional seconds.
				int time1 = System.Convert.ToInt32(time);
				byte[] buff9 = BitConverter.GetBytes(time1);
				date=infkart.EndDate;
				span = date-m_datn;
				time=span.TotalSeconds;
				time1 = System.Convert.ToInt32(time);
				byte[] buff10 = BitConverter.GetBytes(time1);
				
				byte nact=infkart.Active;
				int cena=infkart.Bonus;
				byte[] buff8 = BitConverter.GetBytes(cena);

				String textInCheck = infkart.TextInCheck;
				byte[] buff11= cp866.GetBytes(textInCheck);
				byte len5 = (byte)buff11.Length;

				byte del=(byte)infkart.Deleted;

				// Image size and checksum are sent as zero, with image code 1.
				UInt32 size=0;
				UInt32 crc=0;
				byte[] buff12 = BitConverter.GetBytes(size);
				byte[] buff13 = BitConverter.GetBytes(crc);
				byte imagecod=1; 

				// Body size; it must list every field appended below, in the same order.
				len=(UInt32)(buff1.Length+12+1+buff2.Length+1+buff3.Length+buff4.Length+12+1+buff5.Length+
					1+buff6.Length+buff7.Length+buff9.Length+buff10.Length+1+buff8.Length+
					1+buff11.Length+1+buff12.Length+buff13.Length+1);
				sdata.AddRange(BitConverter.GetBytes(len));
				sdata.AddRange(buff1);
				sdata.AddRange(new byte[12]);
				sdata.Add(len2);
				sdata.AddRange(buff2);
				sdata.Add(len3);
				sdata.AddRange(buff3);
				sdata.AddRange(buff4);
				sdata.AddRange(new byte[12]);
				sdata.Add(len4);
				sdata.AddRange(buff5);
				sdata.Add(tck);
				sdata.AddRange(buff6);
				sdata.AddRange(buff7);
				sdata.AddRange(buff9);
				sdata.AddRange(buff10);
				sdata.Add(nact);
				sdata.AddRange(buff8);
				sdata.Add(len5);
				sdata.AddRange(buff11);
				sdata.Add(del);
				sdata.AddRange(buff12);
				sdata.AddRange(buff13);
				sdata.Add(imagecod);
				sprlen+=len+4;
			}
			sprlen+=9;
			sbuf=BitConverter.GetBytes(sprlen);
			sdata[8]=sbuf[0];
			sdata[9]=sbuf[1];
			sdata[10]=sbuf[2];
			sdata[11]=sbuf[3];
			sdata[12]=9;

			sbuf=BitConverter.GetBytes(idmax);
			sdata[13]=sbuf[0];
			sdata[14]=sbuf[1];
			sdata[15]=sbuf[2];
			sdata[16]=sbuf[3];

			sbuf=BitConverter.GetBytes(len1);
			sdata[17]=sbuf[0];
			sdata[18]=sbuf[1];
			sdata[19]=sbuf[2];
			sdata[20]=sbuf[3];

			sprlen+=4;
			
			sbuf=BitConverter.GetBytes(sprlen);
			byte a1=1;
			sdata[3]=a1;
			sdata[4]=sbuf[0];
			sdata[5]=sbuf[1];
			sdata[6]=sbuf[2];
			sdata[7]=sbuf[3];

			sdata.Add(0x00);
			sdata.Add(0x00);

			buff=sdata.ToArray();	

			return a1;
		}

		/// <summary>
		/// Формирование и пересылка таблицы партнеров
		/// </summary>
		/// <param name="nomrev">Ревизия требующая обновления</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns>статус команды</returns>
		public static byte TablPartners(UInt32 nomrev,ref string message, out byte[] buff) 
		{
			List<byte> sdata = new List<byte>();
			DataQueryResult dataResult = 
				BusinessDomain.DataAccessProvider.IdPartners(new DataQuery(),nomrev); 

			byte[] sbuf = new byte[21];
			sdata.AddRange(sbuf);
			UInt32 sprlen = 0;
			UInt32 len = 0;
			int len1=dataResult.Result.Count;
			int idmax=0;
			for(int i=0;i<len1;i++) 
			{
				int id=(int)dataResult.Result[i][0];
				int idnomrev=(int)dataResult.Result[i][1];
				if(idnomrev>idmax) idmax=idnomrev;
				Partner partn=Partner.GetById(id);
				byte[] buff1 = BitConverter.GetBytes(id);
				String code = partn.Code;
				byte[] buff2=cp866.GetBytes(code);
				byte len2=(byte)buff2.Length;
				
				String name=partn.Name;
				byte[] buff3 = Get866bytes(name);
				byte len3= (byte)buff3.Length;

				String taxNumber = partn.TaxNumber;
				byte[] buff4=cp866.GetBytes(taxNumber);
				byte len4=(byte)buff4.Length;
				
				String bulstat = partn.Bulstat;
				byte[] buff5=cp866.GetBytes(bulstat);
				byte len5=(byte)buff5.Length;
				
				byte skid=0;
				
				// BusinessType 1 clears the buyer flag, 2 clears the supplier flag, any other
				// value leaves both set: 1 gives supplier 1 and buyer 0, 2 gives supplier 0 and
				// buyer 1.
				int tck=(int)partn.BusinessType;
				byte ptck=1; //признак поставщик
				if(tck==2) ptck=0;
				byte pckup=1; //признак покупатель
				if(tck==1) pckup=0;

				byte deleted=0;
				if(partn.Deleted==true) deleted=1; 

				len=(UInt32)(buff1.Length+12+1+buff2.Length+1+buff3.Length+1+buff4.Length+1+buff5.Length+
					1+1+1+1);
				sdata.AddRange(BitConverter.GetBytes(len));
				sdata.AddRange(buff1);
				sdata.AddRange(new byte[12]);
				sdata.Add(len2);
				sdata.AddRange(buff2);
				sdata.Add(len3);
				sdata.AddRange(buff3);
				sdata.Add(len4);
				sdata.AddRange(buff4);
				sdata.Add(len5);
				sdata.AddRange(buff5);
				sdata.Add(skid);
				sdata.Add(ptck);
				sdata.Add(pckup);
				sdata.Add(deleted);
				sprlen+=len+4;
			}
			sprlen+=9;
			sbuf=BitConverter.GetBytes(sprlen);
			sdata[8]=sbuf[0];
			sdata[9]=sbuf[1];
			sdata[10]=sbuf[2];
			sdata[11]=sbuf[3];
			sdata[12]=32;

			sbuf=BitConverter.GetBytes(idmax);
			sdata[13]=sbuf[0];
			sdata[14]=sbuf[1];
			sdata[15]=sbuf[2];
			sdata[16]=sbuf[3];

			sbuf=BitConverter.GetBytes(len1);
			sdata[17]=sbuf[0];
			sdata[18]=sbuf[1];
			sdata[19]=sbuf[2];
			sdata[20]=sbuf[3];

			sprlen+=4;
			
			sbuf=BitConverter.GetBytes(sprlen);
			byte a1=1;
			sdata[3]=a1;
			sdata[4]=sbuf[0];
			sdata[5]=sbuf[1];
			sdata[6]=sbuf[2];
			sdata[7]=sbuf[3];

			sdata.Add(0x00);
			sdata.Add(0x00);
			buff=sdata.ToArray();	

			return a1;
		}
		/// <summary>
		/// Формирование таблицы операторов
		/// </summary>
		/// <param name="nomrev">Ревизия требующая обновления</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns></returns>
		public static byte TablOperator(UInt32 nomrev,ref string message, out byte[] buff) 
		{
			List<byte> sdata = new List<byte>();
			DataQueryResult dataResult = 
				BusinessDomain.DataAccessProvider.IdOpers(new DataQuery(),nomrev); 
			byte[] sbuf = new byte[21];
			sdata.AddRange(sbuf);
			UInt32 sprlen = 0;
			UInt32 len = 0;
			int len1=dataResult.Result.Count;
			int idmax=0;
			for(int i=0;i<len1;i++) 
			{
				int id=(int)dataResult.Result[i][0];
				int idnomrev=(int)dataResult.Result[i][1];
				if(idnomrev>idmax) idmax=idnomrev;
				OperatorPOS opof=OperatorPOS.GetById(id);
				byte[] buff1 = BitConverter.GetBytes(id);
				String name=opof.Name;
				byte[] buff2 = Get866bytes(name);
				byte len2= (byte)buff2.Length;
				String passw=opof.Passw;
				byte[] buff3=cp866.GetBytes(passw);
				byte len3=(byte)buff3.Length;
				
				byte[] prava=opof.Rights;
				String strp="";
				for(int j=0;j<prava.Length;j++) 
				{
					if(prava[j]>0) 
					{
						if(strp.Length>0) strp+=",";
						strp+=OperatorPOS.Lrights[j];
					}
				}
				byte[] buff4=cp866.GetBytes(strp);
				// Unlike the other strings, the rights text has a 2-byte length, so it may exceed
				// 255 bytes.
				UInt16 plen=(UInt16)buff4.Length;
				byte[] buff5 = BitConverter.GetBytes(plen);

				byte del=(byte)opof.Deleted;
				
				// Body: id, 12 pad bytes, name length and name, password length and password,
				// 2-byte rights length and rights, deleted flag.
				len=(UInt32)(buff1.Length+12+1+buff2.Length+1+buff3.Length+2+buff4.Length+1);
				sdata.AddRange(BitConverter.GetBytes(len));
				sdata.AddRange(buff1);
				sdata.AddRange(new byte[12]);
				sdata.Add(len2);
				sdata.AddRange(buff2);
				sdata.Add(len3);
				sdata.AddRange(buff3);
				sdata.AddRange(buff5);
				sdata.AddRange(buff4);
				sdata.Add(del);
				sprlen+=len+4;
			}
			sprlen+=9;
			sbuf=BitConverter.GetBytes(sprlen);
			sdata[8]=sbuf[0];
			sdata[9]=sbuf[1];
			sdata[10]=sbuf[2];
			sdata[11]=sbuf[3];
			sdata[12]=4;

			sbuf=BitConverter.GetBytes(idmax);
			sdata[13]=sbuf[0];
			sdata[14]=sbuf[1];
			sdata[15]=sbuf[2];
			sdata[16]=sbuf[3];

			sbuf=BitConverter.GetBytes(len1);
			sdata[17]=sbuf[0];
			sdata[18]=sbuf[1];
			sdata[19]=sbuf[2];
			sdata[20]=sbuf[3];

			sprlen+=4;
			
			sbuf=BitConverter.GetBytes(sprlen);
			byte a1=1;
			sdata[3]=a1;
			sdata[4]=sbuf[0];
			sdata[5]=sbuf[1];
			sdata[6]=sbuf[2];
			sdata[7]=sbuf[3];
			sdata.Add(0x00);
			sdata.Add(0x00);
			buff=sdata.ToArray();	
			return a1;
		}
		/// <summary>
		/// Формирование таблицы форм оплаты
		/// </summary>
		/// <param name="nomrev">Ревизия требующая обновления</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns></returns>
		public static byte TablFormOpl(UInt32 nomrev,ref string message, out byte[] buff) 
		{
			List<byte> sdata = new List<byte>();
			List<PaymentType>  payments = new List<PaymentType>(BusinessDomain.DataAccessProvider.GetAllPaymentMethods<PaymentType>());
			byte[] sbuf = new byte[21];
			sdata.AddRange(sbuf);
			UInt32 sprlen = 0;
			UInt32 len = 0;
			int len1=payments.Count;
			int idmax=0;
			byte j=1;
			int ik=0;
			for(int i=0;i<len1;i++) 
			{
				byte otklup=0;
				int id=(int)payments[i].Id;
				byte[] buff1 = BitConverter.GetBytes(id);
				String name=payments[i].Name;
				int idnomrev=payments[i].Nomrev;
				if(idnomrev>nomrev) 
				{
					if(idnomrev>idmax) idmax=idnomrev;
					byte[] buff2=Get866bytes(name);
					byte len2=(byte)buff2.Length;
					
					byte baseType=(byte)payments[i].BaseType;
					byte basf=0;
					if(baseType==1)  
					{
						basf=0;
						otklup=1; 
					}
					else 
					{
						basf=j;
						if(j<3) j++;
					}
					

					// The card and prb flags are always sent as 0.
					byte card=0; 
					byte prb=0;
					
					len=(UInt32)(buff1.Length+12+1+buff2.Length+1+1+1+1);
					sdata.AddRange(BitConverter.GetBytes(len));
					sdata.AddRange(buff1);
					sdata.AddRange(new byte[12]);
					sdata.Add(len2);
					sdata.AddRange(buff2);
					sdata.Add(otklup);
					sdata.Add(basf);
					sdata.Add(card);
					sdata.Add(prb);
					ik++;
					
					sprlen+=len+4;
					
				}
			}
			sprlen+=9;
			sbuf=BitConverter.GetBytes(sprlen);
			sdata[8]=sbuf[0];
			sdata[9]=sbuf[1];
			sdata[10]=sbuf[2];
			sdata[11]=sbuf[3];
			sdata[12]=5;
			
			sbuf=BitConverter.GetBytes(idmax);
			sdata[13]=sbuf[0];
			sdata[14]=sbuf[1];
			sdata[15]=sbuf[2];
			sdata[16]=sbuf[3];
			
			sbuf=BitConverter.GetBytes(ik);
			sdata[17]=sbuf[0];
			sdata[18]=sbuf[1];
			sdata[19]=sbuf[2];
			sdata[20]=sbuf[3];
			
			sprlen+=4;
			
			sbuf=BitConverter.GetBytes(sprlen);
			byte a1=1;
			sdata[3]=a1;
			sdata[4]=sbuf[0];
			sdata[5]=sbuf[1];
			sdata[6]=sbuf[2];
			sdata[7]=sbuf[3];
			sdata.Add(0x00);
			sdata.Add(0x00);
			buff=sdata.ToArray();	
			return a1;
		}
		/// <summary>
		/// Формирование таблицы отделов для касс терминала
		/// </summary>
		/// <param name="nomrev">Ревизия требующая обновления</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns></returns>
		public static byte TablSpko(POSterm postm,UInt32 nomrev,ref string message, out byte[] buff) 
		{
			List<byte> sdata = new List<byte>();
			string namemagaz1= "Торговая точка ";
			byte[] buff0 = cp866.GetBytes(namemagaz1);UInt16 lenzag=(UInt16)buff0.Length;
			byte[] buff9 = new byte[8];
			sdata.AddRange(buff9);
			byte[] buff10 = BitConverter.GetBytes(lenzag);
			// The cp866 title is 15 bytes, so ismesh is 17 and the table id lands at byte 29.
			int ismesh=2+lenzag;
			sdata.AddRange(buff10);
			sdata.AddRange(buff0);

			buff9 = new byte[13];
			sdata.AddRange(buff9);

			UInt32 sprlen = 0;
			UInt32 len = 0;
			int len1=0;
			int idf1=postm.IdFkassa;
			int idnf1=postm.IdnFkassa;
			byte[] idotd=new byte[20];
			byte[] idotdno=new byte[20];
			if(idf1>0) 
			{
				Kassa kas = Kassa.GetById(idf1);
				int kodfirm=kas.IdRegistr;
				CompanyRecord firm=CompanyRecord.GetById(kodfirm);
				// The project list is scanned up to 20 entries or the first zero, so it must hold
				// 20 bytes or end with a zero.
				idotd = kas.Proekts; //напр 23,34,0
				for(int i=0;i<20;i++) 
				{
					if(idotd[i]==0) break;
					len1++;
					Proekt pro=Proekt.GetById((int)idotd[i]);
					// Project and register ids are sent as single bytes.
					byte idotk=(byte)pro.Id;
					string name = pro.Name;
					byte[] buff1=Get866bytes(name);
					byte len11=(byte)buff1.Length;
					byte idmgaz=(byte)kas.Id;
					string namemagaz = kas.Name;
					byte[] buff2 = Get866bytes(namemagaz);
					byte len2=(byte)buff2.Length;
					byte fiscal=1;
					string namef=firm.Name;
					byte[] buff3 = Get866bytes(namef);
					byte len3=(byte)buff3.Length;
					// Body: project id, name length and name, register id, name length and name,
					// fiscal flag, company name length and company name.
					len=(UInt32)(2+buff1.Length+1+len2+1+1+1+buff3.Length);
					sdata.AddRange(BitConverter.GetBytes(len));
					sdata.Add(idotk);
					sdata.Add(len11);
					sdata.AddRange(buff1);
					sdata.Add(idmgaz);
					sdata.Add(len2);
					sdata.AddRange(buff2);
					sdata.Add(fiscal);
					sdata.Add(len3);
					sdata.AddRange(buff3);
					sprlen+=len+4;
				}
			}
			if(idnf1>0) 
			{
				Kassa kas = Kassa.GetById(idnf1);
				int kodfirm=kas.IdRegistr;
				CompanyRecord firm=CompanyRecord.GetById(kodfirm);
				idotdno = kas.Proekts; //напр 23,34,0
				for(int i=0;i<20;i++) 
				{
					if(idotdno[i]==0) break;
					len1++;
					Proekt pro=Proekt.GetById((int)idotdno[i]);
					byte idotk=(byte)pro.Id;
					string name = pro.Name;
					byte[] buff1=Get866bytes(name);
					byte len11=(byte)buff1.Length;
					byte idmgaz=(byte)kas.Id;
					string namemagaz = kas.Name;
					byte[] buff2 = Get866bytes(namemagaz);
					byte len2=(byte)buff2.Length;
					byte fiscal=0;
					string namef=firm.Name;
					byte[] buff3 = Get866bytes(namef);
					byte len3=(byte)buff3.Length;
					len=(UInt32)(2+buff1.Length+1+len2+1+1+1+buff3.Length);
					sdata.AddRange(BitConverter.GetBytes(len));
					sdata.Add(idotk);
					sdata.Add(len11);
					sdata.AddRange(buff1);
					sdata.Add(idmgaz);
					sdata.Add(len2);
					sdata.AddRange(buff2);
					sdata.Add(fiscal);
					sdata.Add(len3);
					sdata.AddRange(buff3);
					sprlen+=len+4;
				}
			}
			sprlen+=9;
			buff9 = BitConverter.GetBytes(sprlen);
			sdata[8+ismesh]=buff9[0];
			sdata[9+ismesh]=buff9[1];
			sdata[10+ismesh]=buff9[2];
			sdata[11+ismesh]=buff9[3];
			sdata[12+ismesh]=29;
			
			buff9 = BitConverter.GetBytes(nomrev);
			sdata[13+ismesh]=buff9[0];
			sdata[14+ismesh]=buff9[1];
			sdata[15+ismesh]=buff9[2];
			sdata[16+ismesh]=buff9[3];
			
			buff9 = BitConverter.GetBytes(len1);
			sdata[17+ismesh]=buff9[0];
			sdata[18+ismesh]=buff9[1];
			sdata[19+ismesh]=buff9[2];
			sdata[20+ismesh]=buff9[3];
			
			// The frame length at bytes 4..7 also counts the title prefix.
			sprlen+=(4+(UInt32)ismesh);
			
			buff9=BitConverter.GetBytes(sprlen);
			byte a1=1;
			sdata[3]=a1;
			sdata[4]=buff9[0];
			sdata[5]=buff9[1];
			sdata[6]=buff9[2];
			sdata[7]=buff9[3];
			
			sdata.Add(0x00);
			sdata.Add(0x00);
			
			buff=sdata.ToArray();
			return a1;
		}
		/// <summary>
		/// Отправка в терминал признака о том, что ревизии актуальны
		/// </summary>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <param name="buff">выходные данные</param>
		/// <returns></returns>
		public static byte TablDocSkid(UInt32 nomrev,ref string message, out byte[] buff) 
		{
			List<byte> sdata = new List<byte>();
			byte[] buff9 = new byte[8];
			sdata.AddRange(buff9);
			buff9 = new byte[13];
			UInt32 len = (UInt32)9;
			BitConverter.GetBytes(len).CopyTo(buff9,0);
			
			// One 13-byte array is reused; AddRange copies its current bytes, so changing byte 4
			// afterwards only affects the next copy.
			buff9[4]=33;
			sdata.AddRange(buff9);
			
			buff9[4]=34;
			sdata.AddRange(buff9);

			buff9[4]=35;
			sdata.AddRange(buff9);

			len=39;
			buff9 = new byte[4];
			BitConverter.GetBytes(len).CopyTo(buff9,0);
			byte a1=1;
			sdata[3]=a1;
			sdata[4]=buff9[0];
			sdata[5]=buff9[1];
			sdata[6]=buff9[2];
			sdata[7]=buff9[3];

			sdata.Add(0x00);
			sdata.Add(0x00);

			buff=sdata.ToArray();	
			return a1;
		}

		/// <summary>
		/// Возвращает запрощенный файл
		/// </summary>
		/// <param name="data">данные</param>
		/// <param name="buff">Выходные данные</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <returns></returns>
		public static byte Obnovl(byte[] data,out byte[] buff,ref string message) 
		{
			string path = StoragePaths.AppFolder; 
			DateTime termdatn,datc,datt;
			string namefl=string.Empty;
			int terr=1; 
			int dlinp=data.Length;
			buff=new byte[0];
			termdatn=m_datn;
			datt=m_datn;
			// Read before the length check, so the request needs at least 4 bytes.
			int msec=BitConverter.ToInt32(data,0);
			termdatn=termdatn.AddSeconds(msec);

			bool sendall=false;
			if(dlinp==5) 
			{
				datt=termdatn;
				if(data[4]!=0) sendall=true;
				
				if(!System.IO.Directory.Exists(Path.Combine(path, "ServerFiles"))) System.IO.Directory.CreateDirectory(Path.Combine(path, "ServerFiles"));
				if(!System.IO.Directory.Exists(Path.Combine(path, "ServerFiles", "FirmwareUpdate"))) System.IO.Directory.CreateDirectory(Path.Combine(path, "ServerFiles", "FirmwareUpdate"));
				string[] strfil = System.IO.Directory.GetFiles(Path.Combine(path, "ServerFiles", "FirmwareUpdate"),"resposFront*.tar.gz");
				if(strfil.Length>0) 
				{
					foreach(string filePath in strfil) 
					{
						// Date and time are the fourth and third pieces from the end of the path
						// split on '_' and '.', i.e. a name of the form prefix_D_T.tar.gz; dashes
						// in T become colons before DateTime.TryParse, and names that do not parse
						// are ignored.
						string[] strs=filePath.Split(new char[] { '_','.' });
						int timeIndex=strs.Length-3;
						int dateIndex=strs.Length-4;
						if(dateIndex>=0 && timeIndex>=0) 
						{
							string dateText=strs[dateIndex];
							string timeText=strs[timeIndex];
							dateText=dateText+" "+timeText.Replace('-',':');
							if (System.DateTime.TryParse(dateText, out datc)) 
							{
								// Strictly later: a file dated the same as the terminal's is not
								// offered, and each match raises the bar for the remaining files.
								if(datc>datt) 
								{
									datt=datc;
									namefl=filePath;
									terr=0;
								}
							}
						}
					}
				}
			}
			else 
			{
				terr=3; 
			}
			
			int icount;
			if(terr==0) 
			{
				FileInfo fil = new FileInfo(@namefl);
				string namefile=fil.Name;
				if (sendall) 
				{
					// Reply: bytes 4..7 hold 5 + name length + file length, byte 8 the name
					// length, then the cp866 name, the 4-byte file length and the content; the
					// extra 10 bytes cover the 8-byte frame start and 2 trailing bytes.
					int isize=5+namefile.Length+(int)fil.Length;
					int ifinal=10+isize;
					FileStream stream = fil.Open(FileMode.Open, FileAccess.Read);
					buff=new byte[ifinal];
					BitConverter.GetBytes(isize).CopyTo(buff,4);
					buff[8]=(byte)namefile.Length;
					
					// The name is converted from UTF-8 to cp866, one byte per character, so its
					// byte count equals namefile.Length.
					byte[] prbuff=utf8.GetBytes(namefile);
					byte[] cp866buff = System.Text.Encoding.Convert(utf8,cp866,prbuff);
					cp866buff.CopyTo(buff,9);
					
					int ist=9+cp866buff.Length;
					BitConverter.GetBytes((int)fil.Length).CopyTo(buff,ist);
					try 
					{
						stream.Read(buff, ist+4, (int)fil.Length);
					}
					catch 
					{
						terr=2;
					}
					stream.Close();
				}
				else 
				{
					// Name only: the same layout without the file length and content.
					int isize=5+namefile.Length;
					int ifinal=10+isize;
					buff=new byte[ifinal];
					BitConverter.GetBytes(isize).CopyTo(buff,4);
					buff[8]=(byte)namefile.Length;
					
					byte[] prbuff=utf8.GetBytes(namefile);
					byte[] cp866buff = System.Text.Encoding.Convert(utf8,cp866,prbuff);
					cp866buff.CopyTo(buff,9);
				}
			}
			
			byte ret=9;
			if(terr==0) 
			{
				message=" обнавление "+termdatn.ToString()+" на "+datt.ToString();
			}
			else 
			{
				// For every outcome except a found file the reply is a fixed 15-byte frame with 5
				// in bytes 4..7.
				buff=new byte[15];
				icount=5;
				BitConverter.GetBytes(icount).CopyTo(buff,4);
			}
			if(terr==1) 
			{
				message=" обнавление "+termdatn.ToString()+" отсутствует ";
			}
			else if(terr==2) 
			{
				message=" ошибка считывания ";
				ret=228;
			}
			else if(terr==3) 
			{
				message=" ошибка в данных ";
				ret=228;
			}
			return ret;
		}
		/// <summary>
		/// Принимает фаил от терминала
		/// </summary>
		/// <param name="idtl">Код процедуры</param>
		/// <param name="data">данные</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <returns></returns>
		public static byte CopFile(string idtl, byte[] data,ref string message)
		{
			byte zap;
			string wayP = StoragePaths.AppFolder;
			int lendescr = (int)data[0];
			string namefl = cp866.GetString(data,1,lendescr);
			string namefile = Path.Combine(wayP, "ServerFiles", "UploadedFiles", idtl, namefl);
			if(!IsInsideFolder(Path.Combine(wayP, "ServerFiles", "UploadedFiles", idtl), namefile)) 
			{
				message = " ошибка записи : "+namefile;
				return 233;
			}
			
			try 
			{
				if(!System.IO.Directory.Exists(Path.Combine(wayP, "ServerFiles"))) System.IO.Directory.CreateDirectory(Path.Combine(wayP, "ServerFiles"));
				if(!System.IO.Directory.Exists(Path.Combine(wayP, "ServerFiles", "UploadedFiles"))) System.IO.Directory.CreateDirectory(Path.Combine(wayP, "ServerFiles", "UploadedFiles"));
				if(!System.IO.Directory.Exists(Path.Combine(wayP, "ServerFiles", "UploadedFiles", idtl))) System.IO.Directory.CreateDirectory(Path.Combine(wayP, "ServerFiles", "UploadedFiles", idtl));
			} 
			catch 
			{
				message=" ошибка создания : "+Path.Combine(wayP, "ServerFiles", "UploadedFiles", idtl);	
				return 233;
			}
			zap=11;
			
			FileStream fis;
			try 
			{
				// An existing file is truncated; otherwise Append creates it, so the received
				// content always replaces rather than extends.
				if(File.Exists(namefile)) 
				{
					fis= File.Open(namefile, FileMode.Truncate);
				}
				else 
				{
					fis= File.Open(namefile, FileMode.Append);
				}			
				// The file length follows the name directly, and that many content bytes must be
				// present after it.
				int filelen = BitConverter.ToInt32(data,lendescr+1);
				fis.Write(data,lendescr+5,filelen);
				fis.Flush();
				fis.Close();
				message = " скопирован файл : "+namefile;
				return zap;
			} 
			catch 
			{
				message = " ошибка записи : "+namefile;
				return 233;
			}
		}

		/// <summary>
		/// Отсылат терминалу запрощенный файл
		/// </summary>
		/// <param name="data">данные</param>
		/// <param name="buff">Выходные данные</param>
		/// <param name="message">Выходное сообщение с описанием проблемы</param>
		/// <returns></returns>
		public static byte RevCopFile(byte[] data, out byte[] buff,ref string message)
		{
			string path = StoragePaths.AppFolder; 
			buff = new byte[0];
			
			int lendescr = (int)data[0];
			
			int icount=0;
			int terr=1; // 0- есть файл 1-нет файла 2- ошибка чтения 3- неправильные данные
			bool ogzview=false;
			string namefl=string.Empty;
			if((data.Length>0)&&(data.Length==lendescr+2)) 
			{
				string namefile = cp866.GetString(data,1,lendescr);
				if(data[lendescr+1]!=0) ogzview=true;
				if(!System.IO.Directory.Exists(Path.Combine(path, "ServerFiles"))) System.IO.Directory.CreateDirectory(Path.Combine(path, "ServerFiles"));
				namefl=Path.Combine(path, "ServerFiles", namefile);
				// A name resolving outside ServerFiles, such as one containing "..", is treated as
				// malformed.
				if(!IsInsideFolder(Path.Combine(path, "ServerFiles"), namefl)) 
				{
					terr=3;
				}
				else if(File.Exists(namefl)) 
				{
					terr=0;
					if(ogzview) 
					{
						FileInfo fil = new FileInfo(@namefl);
						// Same reply layout as Obnovl: 5 + name length + file length in bytes
						// 4..7, name length at byte 8, name, 4-byte file length, content.
						int isize=5+lendescr+(int)fil.Length;
						icount=10+isize;
                        FileStream stream = fil.Open(FileMode.Open, FileAccess.Read);
						buff=new byte[icount];
						BitConverter.GetBytes(isize).CopyTo(buff,4);
						buff[8]=data[0];
						Array.Copy(data,1,buff,9,lendescr);
						int ist=9+lendescr;
						BitConverter.GetBytes((int)fil.Length).CopyTo(buff,ist);

						try 
						{
							stream.Read(buff, ist+4, (int)fil.Length);
						}
						catch 
						{
							terr=2;
						}
						stream.Close();
					}
					else
					{
						int isize=5+lendescr;
						icount=10+isize;
						buff=new byte[icount];
						BitConverter.GetBytes(isize).CopyTo(buff,4);
						buff[8]=data[0];
						Array.Copy(data,1,buff,9,lendescr);
					}
				}
			} 
			else 
			{
				terr=3;
			}
			
			byte ret=9;
			if(terr==0) 
			{
				message=" файл "+namefl+" скопирован !";
			}
			else 
			{
				buff=new byte[15];
				icount=5;
				BitConverter.GetBytes(icount).CopyTo(buff,4);
			}
			if(terr==1) 
			{
				message=" файл "+namefl+" отсутствует ";
			}
			else if(terr==2) 
			{
				message=" файл "+namefl+" ошибка считывания ";
				ret=228;
			}
			else if(terr==3) 
			{
				message=" ошибка в данных ";
				ret=228;
			}
			
			return ret;
		}

		/// <summary>
		/// Compares normalized full paths. The folder gets a trailing separator so a sibling such
		/// as "UploadedFilesX" does not match "UploadedFiles", and the file must be strictly
		/// longer, so the folder itself is rejected; case is ignored. Example: base
		/// "/app/ServerFiles/" and file "/app/ServerFiles/../x" resolve to "/app/x", which is
		/// rejected. Any exception from path handling gives false.
		/// </summary>
		private static bool IsInsideFolder(string folder, string file)
		{
			try 
			{
				string baseFull = Path.GetFullPath(folder);
				if(!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith("\\"))
					baseFull += Path.DirectorySeparatorChar;
				string fileFull = Path.GetFullPath(file);
				return fileFull.Length > baseFull.Length && fileFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
			} 
			catch 
			{
				return false;
			}
		}
	}
}
