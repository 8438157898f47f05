/*
 * Reads, adds, removes and updates partner, activity place and region rows, and each method opens
 * its own database context. Every method except GetRegions reports its outcome through an out
 * string. That string is "Success" on success, "Failure" when a looked-up row is absent, or the
 * exception's message when a call throws, and exceptions are caught rather than passed on. List
 * readers return an empty list on error, so callers must check serviceError to tell an empty table
 * from a failure. SavePartners builds on ClearPartners and SavePartner, so a bulk load runs as
 * several separate saves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Services
{
    public static class PartnersService
    {
        /// <summary>
        /// Materializes the whole Partners table inside a using block, so the context is disposed
        /// once the list is built; on error the caller gets the empty list created before the try.
        /// </summary>
        public static List<Partner> GetPartners(out string serviceError)
        {
            var partnerList = new List<Partner>();

            try
            {
                using (var db = new CsmDatabaseContext())
                {
                    partnerList = db.Partners.ToList();
                    serviceError = "Success";
                    return partnerList;
                }
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return partnerList;
            }
        }


        /// <summary>
        /// Returns the full ActivityPlaces table as a list, or the empty list plus the exception
        /// message if the query throws.
        /// </summary>
        public static List<ActivityPlace> GetActivityPlaces(out string serviceError)
        {
            var placeList = new List<ActivityPlace>();
            try
            {
                var db = new CsmDatabaseContext();
                placeList = db.ActivityPlaces.ToList();
                serviceError = "Success";
                return placeList;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return placeList;
            }
        }


        /// <summary>
        /// serviceError is set to "Success" before the conversion loop, so if
        /// PartnerDto.GetFromModel throws, the catch overwrites it with the message and the caller
        /// receives the DTOs converted so far.
        /// </summary>
        public static List<PartnerDto> GetPartnersDto(out string serviceError)
        {
            var entities = new List<Partner>();
            var partnersList = new List<PartnerDto>();
            try
            {
                var db = new CsmDatabaseContext();
                entities = db.Partners.ToList();
                serviceError = "Success";
                foreach (var partner in entities)
                {
                    partnersList.Add(PartnerDto.GetFromModel(partner));
                }
                return partnersList;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return partnersList;
            }
        }
        
        /// <summary>
        /// Returns the first partner whose Inn equals inn exactly, or null when none matches. Null
        /// is also returned on error, so only serviceError ("Success" versus a message) tells a
        /// miss from a failure.
        /// </summary>
        public static Partner GetPartnerByInn(string inn, out string serviceError)
        {
            try
            {
                var db = new CsmDatabaseContext();
                var currPartner = db.Partners.Where(ps => ps.Inn == inn).FirstOrDefault();
                serviceError = "Success";
                return currPartner;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return null;
            }
            
        }

        /// <summary>
        /// Adds newPartner as a new row and saves at once in a context disposed by the using block.
        /// If SaveChanges throws, for example because the insert is rejected, the result is false
        /// with that message.
        /// </summary>
        public static bool SavePartner(Partner newPartner, out string serviceError)
        {
            var isCorrect = true;
            try
            {
                using (var db = new CsmDatabaseContext())
                {
                    db.Partners.Add(newPartner);
                    db.SaveChanges();
                    serviceError = "Success";
                    return isCorrect;
                }
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Same add-and-save pattern as SavePartner, applied to ActivityPlaces.
        /// </summary>
        public static bool SavePlace(ActivityPlace newPlace, out string serviceError)
        {
            var isCorrect = true;
            try
            {
                var db = new CsmDatabaseContext();
                db.ActivityPlaces.Add(newPlace);
                db.SaveChanges();
                serviceError = "Success";
                return isCorrect;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Only PartnerId is read from the DTO, and it is used as the key for Find. A missing row
        /// yields false with "Failure" instead of an exception.
        /// </summary>
        public static bool RemovePartner(PartnerDto removingPartner, out string serviceError)
        {
            var isCorrect = true;
            try
            {
                var db = new CsmDatabaseContext();
                var currPartner = db.Partners.Find(removingPartner.PartnerId);

                if (currPartner == null)
                {
                    serviceError = "Failure";
                    return false;
                }
                db.Partners.Remove(currPartner);
                db.SaveChanges();
                serviceError = "Success";
                return isCorrect;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// The place is located by its FiasId key; every other field of removingPlace is ignored.
        /// </summary>
        public static bool RemovePlace(ActivityPlace removingPlace, out string serviceError)
        {
            var isCorrect = true;
            try
            {
                var db = new CsmDatabaseContext();
                var currPlace = db.ActivityPlaces.Find(removingPlace.FiasId);

                if (currPlace == null)
                {
                    serviceError = "Failure";
                    return false;
                }
                db.ActivityPlaces.Remove(currPlace);
                db.SaveChanges();
                serviceError = "Success";
                return isCorrect;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Loads the tracked entity by PartnerId and copies the DTO's values onto it, so the single
        /// SaveChanges persists them as an update. A missing row returns false with "Failure" and
        /// writes nothing.
        /// </summary>
        public static bool UpdatePartner(PartnerDto updatingPartner, out string serviceError)
        {
            try
            {
                var db = new CsmDatabaseContext();
                var searchedPartner = db.Partners.Find(updatingPartner.PartnerId);

                if (searchedPartner == null)
                {
                    serviceError = "Failure";
                    return false;
                }

                // The camel-case resolver lowercases the first letter of each JSON property name,
                // so Index is stored as index and OrganizationRegion as organizationRegion.
                var serializerSettings = new JsonSerializerSettings();
                serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

                var json = JsonConvert.SerializeObject(updatingPartner.Address, serializerSettings);
                searchedPartner.FullAddress = json;

                searchedPartner.EdoId = updatingPartner.EdoId;
                searchedPartner.Email = updatingPartner.Email;
                searchedPartner.Inn = updatingPartner.Inn;
                searchedPartner.Kpp = updatingPartner.Kpp;
                searchedPartner.Name = updatingPartner.Name;
                searchedPartner.Phone = updatingPartner.Phone;

                var currAddress = updatingPartner.Address;

                // Joins the address parts in a fixed order, with two spaces after some commas. For
                // example, 101000, R, D, T, S, 5, 12 becomes "101000, R,  D, T, S,  5,  12". A
                // null Address or OrganizationRegion throws here, and the catch returns false
                // before SaveChanges, so nothing is written.
                searchedPartner.Address = $"{currAddress.Index}, {currAddress.OrganizationRegion.Name},  {currAddress.District}, {currAddress.Town}, {currAddress.Street},  {currAddress.House},  {currAddress.Appartment}";

                db.SaveChanges();

                serviceError = "Success";
                return true;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        public static bool SavePartners(List<Partner> partnerList, bool isClear, out string serviceError)
        {
            var isCorrect = true;
            try
            {
                var db = new CsmDatabaseContext();

                // isClear empties the table first, as ClearPartners does.
                if (isClear && !ClearPartners(out serviceError))
                    return false;

                // Each partner is saved through SavePartner with its own context and its own
                // SaveChanges, so one failing partner does not stop the rest. A failed save makes
                // the result false, with the last failing partner's error.
                var error = "Success";
                // If ClearPartners fails, its message is already in serviceError and no partner is
                // inserted.
                foreach (var partner in partnerList)
                {
                    if (!SavePartner(partner, out serviceError))
                    {
                        isCorrect = false;
                        error = serviceError;
                    }
                }

                db.SaveChanges();

                // The loop leaves serviceError holding the last partner's own outcome, so the
                // collected error replaces it. For example, if A fails and B succeeds,
                // serviceError is "Success" after B, but the result is false with A's message.
                serviceError = error;
                return isCorrect;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Enumerates every partner row into the context and marks each one deleted, then a single
        /// SaveChanges sends all the deletions. An empty table removes nothing and still returns
        /// "Success".
        /// </summary>
        public static bool ClearPartners(out string serviceError)
        {
            var isCorrect = true;
            try
            {
                var db = new CsmDatabaseContext();

                foreach (var partner in db.Partners)
                {
                    db.Partners.Remove(partner);
                }

                db.SaveChanges();

                serviceError = "Success";
                return isCorrect;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Copies all regions into an ObservableCollection. Because there is no error output, any
        /// exception is swallowed and null is returned rather than an empty collection, so callers
        /// must check for null.
        /// </summary>
        public static ObservableCollection<Region> GetRegions()
        {
            var regionList = new ObservableCollection<Region>();

            try
            {
                var db = new CsmDatabaseContext();

                foreach (var reg in db.Regions)
                {
                    regionList.Add(reg);
                }

                return regionList;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
