using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Domain.DTO.Configuration.Trackings;
using Kernel.Domain.Exceptions;
using Kernel.Domain.DTO;
namespace Kernel.Domain.Services;

public partial class TrackingService: ITrackingService
{
    /// <summary>
    /// Adds one sampling row for the nim. When check_forwarded is false a sampling time must
    /// exist for the nim first.
    /// </summary>
    public async Task<ResponseViewModel> SendSampligs(TrackingModel model){
        var respuesta=new ResponseViewModel();
        
        var model_nim=await _context.Trackings.Where(x=>x.nim == model.nim).FirstOrDefaultAsync();
        
        var check_refused=await _context.WorkOrderExam.Include(a=>a.workOrder).Where(a=>a.workOrder.nim == model.nim).Where(a=>a.refused_check_specimen == true).FirstOrDefaultAsync();
        
        
        var model_resampling=await _context.Trackings.Where(x=>x.nim == model.nim).Where(x=>x.id_process ==2).FirstOrDefaultAsync();
        
        var list_tracking_refused=await _context.WorkOrderExam.Where(x=>x.id_work_order == model.id_work_order).FirstOrDefaultAsync();
        
        // Throws NullReferenceException when the work order has no WorkOrderExam row. Only the
        // first exam of the order is checked.
        if(list_tracking_refused.check_forwarded==false){
            try{
                // A sampling time must already exist for the nim on this path, otherwise
                // KernelException is thrown before any row is written.
                var validation_sample=await _context.SamplingsTime.Where(x=>x.nim == model.nim).FirstOrDefaultAsync();
                
                if(validation_sample==null){
                    throw new KernelException();
                }
            }catch{
                // Any failure in this block, including the missing sampling time, surfaces as a
                // bare KernelException and the inner cause is lost.
                throw new KernelException();
            }
        }
        try{
            var validation_sample=await _context.SamplingsTime.Where(x=>x.nim == model.nim).FirstOrDefaultAsync();
        }catch{
                throw new KernelException();
        }
        try{    
            Tracking model1=new Tracking() { nim=model.nim, id_user=model.id_user, id_process=model.id_process, init_time=DateTime.Now, end_time=DateTime.Now, is_sampling=true, id_work_order=model.id_work_order };
            
            _context.Trackings.Add(model1);
            await _context.SaveChangesAsync();
            respuesta.code=200; respuesta.status=true; respuesta.success=true; respuesta.data=model1;
        }catch(Exception){ // NOSONAR
            throw new KernelException();
        }
        return respuesta;
    }

    /// <summary>
    /// Returns the samples this user sent (process 2) that have no process-3 tracking row for the
    /// same nim yet. The process-3 check is across all users. Any other type value yields an empty
    /// list.
    /// </summary>
    public async Task<List<SendSample>> DetailSend(ListSend model, int id_user){

        var historic_send = new List<SendSample>();
        
        if (model.type=="all")
        {
            var result = await _context.Trackings.Where(x => x.id_user == id_user).Where(x => x.id_process == 2)
            .OrderByDescending(x => x.created_at)
            .ToListAsync();

            foreach (var item in result)
            {
                // One query per sent row. A nim sent several times is listed once per send row.
                var resp = await _context.Trackings
                .Where(x => x.id_process == 3)
                .Where(x => x.nim == item.nim)
                .ToListAsync();
                if (resp.Count == 0)
                {
                    // Yields at most one entry, because the user filter matches one id.
                    var list = await _context.Users.Where(a => a.id_user == item.id_user)
                    .Select(x => new SendSample
                    {
                        id_user_capture = x.id_user,
                        nims = item.nim,
                        fech = item.created_at.ToString()

                    }).ToListAsync();
                    historic_send.AddRange(list);
                }
                
            }
     
        }else if (model.type=="filter")
        {
            // Parse throws FormatException on bad or empty dates. date_init keeps its time of day.
            DateTime date_init = DateTime.Parse(model.date_init);
            DateTime date_end = DateTime.Parse(model.date_end).Date;
            // Widens the end to the last tick of that day, e.g. 2024-03-10 becomes 2024-03-10
            // 23:59:59.9999999, so sends from the whole end day are included.
            DateTime end = date_end.AddDays(1).AddTicks(-1);

            var result = await _context.Trackings.Where(x => x.id_user == id_user).Where(x => x.id_process == 2).Where(x=> x.created_at >= date_init && x.created_at <= end)
            .ToListAsync();

            foreach (var items in result)
            {
                
                var resp = await _context.Trackings
                .Where(x => x.id_process == 3 )
                .Where(x => x.nim == items.nim )
                .ToListAsync();
                
                if (resp.Count == 0)
                {
                    var list = await _context.Users.Where(a => a.id_user == items.id_user)
                    .Select(x => new SendSample
                    {
                        id_user_capture = x.id_user,
                        nims = items.nim,
                        fech = items.created_at.ToString()

                    }).ToListAsync();
                    historic_send.AddRange(list);
                }
                
            }
        }

        return historic_send;
    }

    /// <summary>
    /// Copies the flags from every entry in list_refusedTracking onto each matching exam. Only the
    /// last entry's values remain, but each pass is saved. Then every tracking row of that exam is
    /// marked refused with the given return reason. Always returns the same message, even when
    /// nothing matched.
    /// </summary>
    public async Task<string> RefusedSection(List<ListRefusedSection> model)
    {
        foreach (var _item in model)
        {

            var resultSection = await _context.WorkOrderExam
            .Where(x => x.id_work_order == _item.id_work_order)
            .Where(x => x.id_work_order_exam == _item.id_work_order_exam)
            .ToListAsync();
            // ToListAsync never returns null, so this is always true. An empty list just skips the
            // loop.
            if (resultSection != null)
            {
                foreach (var _obj in resultSection)
                {
                    foreach (var data in _item.list_refusedTracking)
                    {
                        _obj.check_specimen = data.check_specimen;
                        _obj.refused_check_specimen = data.refused_check_specimen;

                        _obj.is_send1 = data.is_send1;
                        _obj.is_send2 = data.is_send2;
                        _obj.is_send3 = data.is_send3;

                        // Muestra rechazada y devuelta para que la recojan nuevamente
                        await _context.SaveChangesAsync();

                    }

                }
            }
            // Runs even when no exam matched, so tracking rows can be refused on their own.
            var result = await _context.Trackings
           .Where(a => a.id_work_order == _item.id_work_order)
           .Where(a => a.id_work_order_exam == _item.id_work_order_exam)
           .ToListAsync();
            if (result.Count > 0)
            {
                foreach (var _item2 in result)
                {
                    // Muestra rechazada y devuelta para que la recojan nuevamente
                    _item2.is_refused = true;
                    _item2.id_return_reason = _item.id_return_reason;
                    await _context.SaveChangesAsync();


                }

            }
        }
        
        return "Muesta Rechazada";
        
    }


    /// <summary>
    /// Lists the distinct nims this user tracked today in the given process and section, counted
    /// from local midnight up to now. Each listed nim adds to total_nim, or total_refused if refused.
    /// </summary>
    public async Task<TrackingViewsNim> DetailNimTracking2(int id_user, int id_process,int id_section)
    {
        TrackingViewsNim detal_nim_tracking = new();
        List<TrackingListNim> listN = new();

        var countNim = 0;
        var countNimR = 0;
        
        // The string is built only to be parsed back, giving local midnight of today.
        var hoy = DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00";
       
        var result = await _context.Trackings.OrderByDescending(x=>x.created_at).Where(x=>x.id_user==id_user).Where(x=>x.id_process==id_process).Where(x=>x.id_section==id_section).Where(x => x.created_at >= DateTime.Parse(hoy) && x.created_at <= DateTime.Now)
        .Select(x => x.nim)
        .GroupBy(x => x)
        .Select(x => x.Key)
        .ToListAsync();


        foreach(var item in  result)
        {
            // Takes an arbitrary first tracking row of the nim from any user, process or section.
            // Its id, user and is_refused fill the list entry.
            var nim =  await _context.Trackings.Where(x=>x.nim== item).FirstOrDefaultAsync();

            var work_order = await _context.WorkOrder
            .Include(x => x.WorkOrderExams)
            .Where(x => x.nim == item)
            .ToListAsync();

            var status= false;

            // Nims with no work order are left out of the result.
            if (work_order.Count != 0)
            {
                var resultT= await _context.Trackings.Where(x=>x.nim == nim.nim).Where(x=>x.id_section==id_section).ToListAsync();
               
                // Only the last row in the loop decides status. complete is true when that row has
                // no return reason, whatever the earlier rows hold.
                foreach (var items in resultT)
                {
                    if(items.id_return_reason == null)
                    {
                        status=true;
                    }
                    else
                    {
                        status= false;
                    }
                }
                listN.Add(new TrackingListNim {

                    id_tracking = nim.id_tracking,
                    id_user= nim.id_user,
                    nim = nim.nim,
                    is_refused = nim.is_refused,
                    enviado= "recibido",
                    complete= status
                    
                });

                if (nim.is_refused == true)
                {
                    countNimR++;
                }
                else
                {
                    countNim++;
                }

            }
        }
        detal_nim_tracking.TrackingListNim = listN;
        detal_nim_tracking.total_nim = countNim;
        detal_nim_tracking.total_refused = countNimR;

        return detal_nim_tracking;


    }
}
